/*
 * Wraps a CoolWebSocket connection to the notification endpoint, forwarding text messages, errors
 * and connection state through events. Connect starts a heartbeat loop and opens a fresh socket.
 * Every 15 seconds the loop reports the state, and when the socket is not open it disposes the
 * socket and opens a new one. Close cancels the heartbeat before disposing, which stops further
 * reconnection.
 */
using CoolWebSocketClient;
using System.IO;
using System.Net.WebSockets;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.Services
{
    public class WebSocketClient : IWebSocketClient
    {
        #region properties
        private CoolWebSocket _webSocket;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly IAppConfigService _configService;
        private readonly ISystemLogger _logger;
        public event EventHandler<string> MessageReceived;
        public event EventHandler<ErrorEventArgs> ErrorOccured;
        public event EventHandler<bool> ConnectionStatus;
        public string Url { get; set; }
        /// <summary>
        /// False when no socket has been created yet.
        /// </summary>
        public bool IsConnected => _webSocket?.State == WebSocketState.Open;
        #endregion

        #region init

        public WebSocketClient(IAppConfigService configService, ILoggerFactory loggerFactory)
        {
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _logger = loggerFactory.GetSystemLogger(Modules.VaxModule);
        }

        /// <summary>
        /// The ?? binds looser than +, so a set Url is used unchanged; otherwise the connect path
        /// is appended to the configured base.
        /// </summary>
        private string GetUrl() => Url ?? _configService.WebSocketUrl + "/AppServer/api/v1/notifications/connect";

        private void CreateWebSocket()
        {
            _webSocket = new CoolWebSocket();
            _webSocket.OnClose += OnClose;
            _webSocket.OnError += OnError;
            _webSocket.OnMessage += OnMessageReceived;
            _webSocket.OnOpen += OnOpen;
        }

        /// <summary>
        /// Reports true only when the socket is actually open at the time of the callback.
        /// </summary>
        private void OnOpen()
        {
            if (_webSocket.State == WebSocketState.Open)
            {
                ConnectionStatus?.Invoke(this, true);
            }
        }

        /// <summary>
        /// Cancels any earlier loop first, so repeated Connect calls leave one heartbeat running.
        /// Exceptions in an iteration are swallowed and the loop continues, so a failed reconnect
        /// is retried 15 seconds later.
        /// </summary>
        private void RunHeartBeat()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(15));
                        // Cancellation is checked only after each delay, so Close stops the loop
                        // at its next wake-up, up to 15 seconds later.
                        if (token.IsCancellationRequested) break;
                        if (!_webSocket.IsOpen)
                        {
                            // Status handlers run on separate tasks and their exceptions are
                            // discarded, so a failing subscriber cannot stop the heartbeat.
                            Task.Run(() =>
                            {
                                try
                                {
                                    ConnectionStatus?.Invoke(this, false);
                                }
                                catch { }
                            });
                            await Task.Run(async () =>
                            {
                                DisposeSocketClient();
                                await CreateNConnect();
                                // If Close ran during the reconnect, the socket that was just
                                // opened is disposed again.
                                if (token.IsCancellationRequested)
                                {
                                    DisposeSocketClient();
                                }
                            });
                        }
                        else
                        {
                            Task.Run(() =>
                            {
                                try
                                {
                                    ConnectionStatus?.Invoke(this, true);
                                }
                                catch { }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }, token);

        }

        #endregion

        #region method
        /// <summary>
        /// Returns false instead of throwing when opening fails. The heartbeat is already running
        /// by then and keeps retrying.
        /// </summary>
        public async Task<bool> Connect()
        {
            RunHeartBeat();
            DisposeSocketClient();
            return await Task.Run(async () =>
            {
                try
                {
                    await CreateNConnect();
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }).ConfigureAwait(false);
        }

        private async Task CreateNConnect()
        {
            CreateWebSocket();
            var url = GetUrl();
            await _webSocket.Open(new Uri(url));
        }

        /// <summary>
        /// Empty or null frames are ignored. Each message is decoded and raised on its own task, so
        /// two messages can reach handlers in either order.
        /// </summary>
        private void OnMessageReceived(CoolWebSocketMessageType messageType, byte[] message)
        {
            try
            {
                if (message != null && message.Any())
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            MessageReceived?.Invoke(this, _webSocket.ReadString(message));
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("---- Websocket message received error...", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Error("---- Websocket message error...", ex);
            }
        }

        private void OnClose(CoolWebSocketCloseStatus closeStatus, string closeMessage)
        {
        }

        private void NotifyLogout()
        {
            MessageReceived?.Invoke(this, null);
        }

        private void OnError(CoolWebSocketError errorCode, string errorMessage)
        {
            _logger.Error($"---- Websocket error : {errorCode}-{errorMessage}");
        }

        /// <summary>
        /// Cancelling first keeps the heartbeat from reopening the socket after it is disposed.
        /// </summary>
        public void Close()
        {
            _cancellationTokenSource?.Cancel();
            DisposeSocketClient();
        }

        /// <summary>
        /// Handlers are detached before closing so the old socket's events no longer reach this
        /// client; a socket that is already Closed is not closed again.
        /// </summary>
        private void DisposeSocketClient()
        {
            if (_webSocket == null) return;
            _webSocket.OnClose -= OnClose;
            _webSocket.OnError -= OnError;
            _webSocket.OnMessage -= OnMessageReceived;
            _webSocket.OnOpen -= OnOpen;
            if (_webSocket.State != WebSocketState.Closed)
            {
                _webSocket.Close(CoolWebSocketCloseStatus.NormalClosure, null);
            }
        }
        #endregion
    }
}

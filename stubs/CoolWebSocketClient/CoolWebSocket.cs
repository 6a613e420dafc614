// Stand-in for the CoolWebSocketClient package (not served here), written from 004's WebSocketClient: a working
// client that hands on to System.Net.WebSockets.ClientWebSocket. Open(uri) connects and raises OnOpen, then a
// receive loop raises OnMessage for each whole message, OnClose when the server closes and OnError when the
// connection fails; Close(status, message) sends the closing handshake. State / IsOpen tell the socket's state,
// ReadString decodes a received text message.
using System.IO;
using System.Net.WebSockets;
using System.Text;

namespace CoolWebSocketClient
{
    public enum CoolWebSocketMessageType
    {
        Text,
        Binary
    }

    /// <summary>Close codes as the WebSocket protocol numbers them.</summary>
    public enum CoolWebSocketCloseStatus
    {
        NormalClosure = 1000,
        EndpointUnavailable = 1001,
        ProtocolError = 1002,
        Empty = 1005,
        InternalServerError = 1011
    }

    public enum CoolWebSocketError
    {
        ConnectFailed,
        ReceiveFailed,
        CloseFailed
    }

    public class CoolWebSocket
    {
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(5);
        private readonly CancellationTokenSource _receiveCancellation = new CancellationTokenSource();
        private ClientWebSocket _socket;

        public event Action OnOpen;

        public event Action<CoolWebSocketMessageType, byte[]> OnMessage;

        public event Action<CoolWebSocketCloseStatus, string> OnClose;

        public event Action<CoolWebSocketError, string> OnError;

        public WebSocketState State => _socket?.State ?? WebSocketState.None;

        public bool IsOpen => State == WebSocketState.Open;

        public async Task Open(Uri uri)
        {
            var socket = new ClientWebSocket();
            _socket = socket;
            try
            {
                await socket.ConnectAsync(uri, _receiveCancellation.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                OnError?.Invoke(CoolWebSocketError.ConnectFailed, ex.Message);
                throw;
            }
            OnOpen?.Invoke();
            _ = Task.Run(() => ReceiveLoop(socket));
        }

        public void Close(CoolWebSocketCloseStatus status, string message)
        {
            var socket = _socket;
            if (socket == null)
                return;
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
            {
                // The receive loop takes the server's answer; without one in time it is aborted.
                _receiveCancellation.CancelAfter(CloseTimeout);
                _ = CloseOutput(socket, status, message);
            }
            else
            {
                _receiveCancellation.Cancel();
                socket.Abort();
                socket.Dispose();
            }
        }

        public string ReadString(byte[] message)
        {
            return Encoding.UTF8.GetString(message);
        }

        private async Task CloseOutput(ClientWebSocket socket, CoolWebSocketCloseStatus status, string message)
        {
            try
            {
                await socket.CloseOutputAsync((WebSocketCloseStatus)status, message, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                OnError?.Invoke(CoolWebSocketError.CloseFailed, ex.Message);
            }
        }

        private async Task ReceiveLoop(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), _receiveCancellation.Token)
                        .ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None)
                                .ConfigureAwait(false);
                        OnClose?.Invoke((CoolWebSocketCloseStatus)(int)(result.CloseStatus ?? WebSocketCloseStatus.Empty),
                            result.CloseStatusDescription);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    var type = result.MessageType == WebSocketMessageType.Text
                        ? CoolWebSocketMessageType.Text
                        : CoolWebSocketMessageType.Binary;
                    var bytes = message.ToArray();
                    message.SetLength(0);
                    OnMessage?.Invoke(type, bytes);
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke(CoolWebSocketError.ReceiveFailed, ex.Message);
            }
            finally
            {
                socket.Dispose();
            }
        }
    }
}

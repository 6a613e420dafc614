using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Dravavik.Common.Services;

namespace Dravavik.Tests.Common;

/// <summary>
/// An HTTP server on 127.0.0.1 for one test: answers each request with the handler's status and
/// body, records what arrived, and sends the queued texts to a client of the notification socket.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<HttpListenerRequest, string, (int Status, string Body)> _handler;

    public TestServer(Func<HttpListenerRequest, string, (int Status, string Body)> handler)
    {
        _handler = handler;
        // A port that AppConfigService reads as an https port (":443" in ":44321") is passed over:
        // this server speaks plain http.
        do
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        } while (new AppConfigService().ProcessProtocol(Address).StartsWith("https"));
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public int Port { get; }

    /// <summary>The server address as the settings name it: host and port, no scheme.</summary>
    public string Address => $"127.0.0.1:{Port}";

    public ConcurrentQueue<(string Method, string Path, string Authorization, string Body)> Requests { get; } = new();

    /// <summary>
    /// Common's WebApiClient as the program builds it, sending to a server address (host and port)
    /// with the given tokens, and the settings that name that server.
    /// </summary>
    public static (WebApiClient Client, AppConfigService Config) Join(string serverAddress, TokenProvider tokens = null)
    {
        var config = new AppConfigService();
        config.UpdateServer(serverAddress);
        return (new WebApiClient(tokens ?? new TokenProvider(), config, new LoggerFactory(), new SystemInfra(), new FileService()), config);
    }

    public BlockingCollection<string> SocketMessages { get; } = new();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    private async Task Handle(HttpListenerContext context)
    {
        if (context.Request.IsWebSocketRequest)
        {
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            foreach (var text in SocketMessages.GetConsumingEnumerable())
                await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            return;
        }
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        Requests.Enqueue((context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["VII-Authorization"], body));
        var (status, answer) = _handler(context.Request, body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        var bytes = Encoding.UTF8.GetBytes(answer ?? "");
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    public void Dispose()
    {
        SocketMessages.CompleteAdding();
        _listener.Close();
    }
}

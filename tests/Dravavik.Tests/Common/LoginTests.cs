/*
 * Drives AuthService.Login against a local TestServer and checks three things: what reached the
 * server, what the shared TokenProvider holds afterwards, and the error text AuthService reports.
 * Join first installs a fresh Unity container holding a fake notification service as the shared
 * ContainerLocator, then builds the services on one TokenProvider. Later tests in the collection
 * replace that container. The keep-alive runs in the background after a login, so the tests poll
 * with a deadline instead of awaiting it.
 */
using System.Text;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;
using Dravavik.Tests.Bootstrapper;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace Dravavik.Tests.Common;

/// <summary>
/// The login/token path: AuthService -> WebApiClient -> the server, and the token the keep-alive
/// then sends; the server is an HttpListener on 127.0.0.1 named by the server setting. Tests that
/// set the shared ContainerLocator run one at a time in this collection.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class LoginTests
{
    /// <summary>
    /// Builds one login stack per test against the given host:port. The TokenProvider it returns is
    /// the same one WebApiClient uses, so the test sees each token the client stores.
    /// </summary>
    private static (AuthService Auth, TokenProvider Tokens, LicenseService License) Join(string serverAddress)
    {
        var container = new UnityContainerExtension();
        // Only the notification service is registered, so this container serves only that
        // resolution.
        container.Instance.RegisterInstance(Fake<INotificationService>.Create().Service);
        ContainerLocator.SetContainerExtension(container);

        // Shared by WebApiClient and AuthService; reading its Token is how the tests observe login
        // and keep-alive results.
        var tokens = new TokenProvider();
        var webApiClient = TestServer.Join(serverAddress, tokens).Client;
        var license = new LicenseService(webApiClient);
        var auth = new AuthService(webApiClient, tokens, Fakes.Locale(), license,
            new EventAggregator(), new SystemInfra(), new LoggerFactory());
        return (auth, tokens, license);
    }

    [Fact]
    public async Task LoginSendsTheCredentialsAndTheKeepAliveCarriesTheToken()
    {
        // Routes by path only; any other path gets 404 with an empty body.
        using var server = new TestServer((request, _) => request.Url.AbsolutePath switch
        {
            "/AppServer/api/v1/login" => (200, """{"Status":"Authorized","Token":"token-1","TokenTimeout":"00:30:00","SessionId":"s"}"""),
            "/AppServer/api/v1/sessions/keep-alive" => (200, """{"Token":"token-2","TokenTimeout":"00:30:00"}"""),
            _ => (404, "")
        });
        var (auth, tokens, license) = Join(server.Address);

        Assert.True(await auth.Login("admin", "secret"));

        var login = server.Requests.Single(r => r.Path == "/AppServer/api/v1/login");
        // Reads only Username and Password from the recorded login body; other fields are ignored.
        var sent = JsonConvert.DeserializeAnonymousType(login.Body, new { Username = "", Password = "" });
        // The user name is sent as is, while Password carries base64 of the UTF-8 text
        // "admin:secret", not the bare password.
        Assert.Equal(("admin", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret"))), (sent.Username, sent.Password));
        Assert.True(auth.IsLoggedIn);
        // Waits up to 10 s for the keep-alive answer to replace token-1 with token-2.
        var deadline = DateTime.Now.AddSeconds(10);
        while (tokens.Token != "token-2" && DateTime.Now < deadline)
            await Task.Delay(50);
        // TestServer records the VII-Authorization header, so the first keep-alive must carry the
        // token the login returned.
        Assert.Equal("Bearer token-1", server.Requests.First(r => r.Path == "/AppServer/api/v1/sessions/keep-alive").Authorization);
        Assert.Equal("token-2", tokens.Token);
        // A server that grants no licence leaves the licence expired.
        Assert.True(license.IsLicenseExpired);
    }

    [Fact]
    public async Task AFailedKeepAliveKeepsTheToken()
    {
        using var server = new TestServer((request, _) => request.Url.AbsolutePath switch
        {
            "/AppServer/api/v1/login" => (200, """{"Status":"Authorized","Token":"token-1","TokenTimeout":"00:30:00","SessionId":"s"}"""),
            "/AppServer/api/v1/sessions/keep-alive" => (500, ""),
            _ => (404, "")
        });
        var (auth, tokens, _) = Join(server.Address);

        Assert.True(await auth.Login("admin", "secret"));

        // First waits up to 10 s for a keep-alive request to arrive at all.
        var deadline = DateTime.Now.AddSeconds(10);
        while (!server.Requests.Any(r => r.Path == "/AppServer/api/v1/sessions/keep-alive") && DateTime.Now < deadline)
            await Task.Delay(50);
        // The keep-alive's answer is handled at once; give it a second to (wrongly) drop the token.
        deadline = DateTime.Now.AddSeconds(1);
        // Leaves the loop early only if the token becomes null; otherwise the full second passes.
        while (tokens.Token != null && DateTime.Now < deadline)
            await Task.Delay(50);
        Assert.Contains(server.Requests, r => r.Path == "/AppServer/api/v1/sessions/keep-alive");
        // A 500 keep-alive is expected to leave the login token in place.
        Assert.Equal("token-1", tokens.Token);
    }

    [Fact]
    public async Task FailedLoginsExplainThemselves()
    {
        // Every path answers 401 with an error code and a moduleNames argument.
        using (var server = new TestServer((_, _) => (401,
                   """{"Code":12,"Message":"limit","Arguments":[{"Name":"moduleNames","Value":"Concurrent Users"}]}""")))
        {
            var (auth, tokens, _) = Join(server.Address);
            Assert.False(await auth.Login("admin", "secret"));
            // The expected message is built from the moduleNames argument's value.
            Assert.Equal("Concurrent Users license limit was reached", auth.ErrorMessage);
            Assert.Null(tokens.Token);
        }

        // A 200 whose Status is Unauthorized carries the list of password rule failures.
        using (var server = new TestServer((_, _) => (200, """{"Status":"Unauthorized","LstPswdStatus":["PswdMinimumLength","NoDigitInPswd"]}""")))
        {
            var (auth, _, _) = Join(server.Address);
            Assert.False(await auth.Login("admin", "secret"));
            // Each listed status is expected in list order, split at its word boundaries with
            // underscores, and followed by a newline.
            Assert.Equal("Pswd_Minimum_Length" + Environment.NewLine + "No_Digit_In_Pswd" + Environment.NewLine, auth.ErrorMessage);
        }

        int closedPort;
        // The port is taken from a server that is disposed at once, so the login is sent to a port
        // with no listener.
        using (var closed = new TestServer((_, _) => (404, ""))) closedPort = closed.Port;
        var (offline, _, _) = Join($"127.0.0.1:{closedPort}");
        Assert.False(await offline.Login("admin", "secret"));
        // A connection failure yields the server-unavailable text rather than a server message.
        Assert.Equal("application_server_unavailable_err_msg", offline.ErrorMessage);
    }
}

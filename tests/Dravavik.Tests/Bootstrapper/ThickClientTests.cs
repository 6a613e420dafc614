/*
 * Runs the thick client's settings service, auth service and clock against a local test HTTP
 * server and an in-memory cache. A Unity container is also set as the global one, for code that
 * looks services up through ContainerLocator. Join wires one client per test: the container
 * registrations, a TokenProvider and WebApiClient, then AuthService and UserSettingsService over
 * them. Server maps each request path to a fixed status and JSON body. The tests that use the
 * server log in before touching the settings.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reflection;
using Dravavik.Bootstrapper.Services;
using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.PLC;
using Dravavik.Common.Services;
using Dravavik.Tests.Common;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace Dravavik.Tests.Bootstrapper;

/// <summary>
/// The thick client's settings pages and clock, joined as the Bootstrapper joins them: the pages
/// -> UserSettingsService -> the cache and a server on 127.0.0.1 (through WebApiClient). LoginVm
/// and ShellVm (login, server switch) use WPF types in their handlers and are not run here; their
/// server path is AuthService's, tested in Common/LoginTests.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class ThickClientTests
{
    /// <summary>A cache in memory, keyed like CacheService.</summary>
    public class MemoryCache : DispatchProxy
    {
        /// <summary>
        /// Holds each saved state as JSON text under its key, so every read deserialises a new
        /// object of the type the caller asks for.
        /// </summary>
        public ConcurrentDictionary<string, object> Entries { get; } = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var key = (string)args[0];
            switch (method.Name)
            {
                case nameof(ICacheService.SaveState):
                    // Serialising on save keeps the entry apart from later changes to the caller's
                    // object, and the local-settings assertion reads this JSON back.
                    Entries[key] = JsonConvert.SerializeObject(args[1]);
                    return null;
                case nameof(ICacheService.DeleteState):
                    Entries.TryRemove(key, out _);
                    return null;
                default:
                    // Any other method counts as a read: the stored JSON is parsed to the method's
                    // return type, or null comes back when the key is missing.
                    return Entries.TryGetValue(key, out var json) ? JsonConvert.DeserializeObject((string)json, method.ReturnType) : null;
            }
        }
    }

    private sealed class Client
    {
        public AuthService Auth;
        public MemoryCache Cache;
        public UserSettingsService Settings;
    }

    /// <summary>
    /// The locale, notification and logger factory go into the global container before the services
    /// are built, and AuthService is added once it exists; both services share one WebApiClient.
    /// </summary>
    private static Client Join(string serverAddress)
    {
        var container = new UnityContainerExtension();
        ContainerLocator.SetContainerExtension(container);
        container.Instance.RegisterInstance(Fakes.Locale());
        container.Instance.RegisterInstance(Fake<INotificationService>.Create().Service);
        container.Instance.RegisterInstance<ILoggerFactory>(new LoggerFactory());

        var tokens = new TokenProvider();
        var webApiClient = TestServer.Join(serverAddress, tokens).Client;
        // DispatchProxy.Create returns the proxy typed as ICacheService; the cast through object
        // reaches MemoryCache's Entries.
        var client = new Client { Cache = (MemoryCache)(object)DispatchProxy.Create<ICacheService, MemoryCache>() };
        client.Auth = new AuthService(webApiClient, tokens, Fakes.Locale(), new LicenseService(webApiClient),
            new EventAggregator(), new SystemInfra(), new LoggerFactory());
        container.Instance.RegisterInstance<IAuthService>(client.Auth);
        client.Settings = new UserSettingsService(webApiClient, (ICacheService)(object)client.Cache, client.Auth);
        return client;
    }

    /// <summary>
    /// Each path gets a fixed answer: change-password always fails with 400 so that the password
    /// test sees a rejection, and any other path returns 404.
    /// </summary>
    private static TestServer Server() => new((request, _) => request.Url.AbsolutePath switch
    {
        "/AppServer/api/v1/login" => (200, """{"Status":"Authorized","Token":"t1","TokenTimeout":"00:30:00","SessionId":"s"}"""),
        "/AppServer/api/v1/change-password" => (400, """{"Code":1,"Message":"Wrong Password"}"""),
        "/AppServer/api/v1/user-settings" => (200, """{"Bag":"{\"SelectedTimeZone\":\"local\"}","EntityId":"admin"}"""),
        "/AppServer/api/v1/time-zones" => (200, """[{"Name":"(UTC+01:00) Berlin","Offset":60,"Value":"Europe/Berlin"}]"""),
        "/AppServer/api/v1/server-time" => (200, """{"LocalTime":"2026-01-01T12:00:00","TimeZone":"UTC","UtcTime":"2026-01-01T12:00:00"}"""),
        _ => (404, "")
    });

    /// <summary>
    /// What every settings page reads and writes: after login the remote part, the time zones and
    /// the server's time come from the server; a save keeps the local part on this computer and
    /// sends the remote bag back, and the stream hands the saved settings to the pages.
    /// </summary>
    [Fact]
    public async Task SettingsLoadFromTheServerAndSaveBackThroughTheService()
    {
        using var server = Server();
        var client = Join(server.Address);
        Assert.True(await client.Auth.Login("admin", "secret"));
        UserSettingsModel pushed = null;
        client.Settings.UserSettingsStream.Subscribe(v => pushed = v);

        // After this call, pushed holds what the pages would receive: the user name, the remote
        // bag, the time zones and the server time.
        await client.Settings.LoadResources();

        Assert.Equal("admin", pushed.UserName);
        Assert.Equal("local", pushed.RemoteSettings.Bag.SelectedTimeZone);
        Assert.Equal("Europe/Berlin", pushed.TimeZonesDetails.Single().Value);
        Assert.Equal("UTC", pushed.ServerTimeInfo.TimeZone);

        // Cleared so that the assertion below proves the save itself pushed a model.
        pushed = null;
        client.Settings.UserSettings.LocalSettings.AllNotifications = true;
        client.Settings.UserSettings.RemoteSettings.Bag.SelectedTimeZone = "server";
        await client.Settings.SaveUserSettings();

        Assert.NotNull(pushed);
        // The local part is read back from the cache under the service's key, not from the server.
        Assert.True(JsonConvert.DeserializeObject<LocalSettings>((string)client.Cache.Entries[UserSettingsService.LocalSettingsKey]).AllNotifications);
        var put = server.Requests.Single(r => r.Method == "PUT" && r.Path == "/AppServer/api/v1/user-settings");
        // The PUT body carries the bag as a JSON string inside JSON, so it is parsed twice.
        var bag = JsonConvert.DeserializeObject<SettingsBag>(JsonConvert.DeserializeObject<RemoteSettingsSave>(put.Body).Bag);
        Assert.Equal("server", bag.SelectedTimeZone);
    }

    [Fact]
    public async Task APasswordChangeReportsTheServersAnswerOnThePasswordPage()
    {
        using var server = Server();
        var client = Join(server.Address);
        Assert.True(await client.Auth.Login("admin", "secret"));
        client.Settings.UserSettings.UserName = "admin";
        var page = new UserPasswordSettingsVm { CurrentPassword = "old", NewPassword = "new", VerifyNewPassword = "new" };
        // UserSettingsVm re-initialises every page on each settings push, which clears the page's
        // answer (Init serialises WPF types, so it can't run here): the answer must come after.
        var order = new List<string>();
        // Skip(1) leaves out the stream's first value, so only a later push is recorded.
        client.Settings.UserSettingsStream.Skip(1).Subscribe(_ => order.Add("settings"));
        client.Settings.PassowrdSettingsStream.Subscribe(_ => order.Add("password"));

        page.Save(client.Settings);
        await client.Settings.SaveUserSettings();

        // The page shows its own text for the rejection rather than the server's message, the
        // settings push comes before the password answer, and the change model is cleared by the
        // end of the save.
        Assert.Equal("Incorrect Password", page.Status);
        Assert.Equal(new[] { "settings", "password" }, order);
        Assert.Null(client.Settings.UserSettings.ChangePasswordModel);
    }

    [Fact]
    public void TheClockFollowsTheChosenTimeZone()
    {
        // Only the UserSettings getter is answered; every other member of the fake returns
        // default, so UseLocalTime is false at first.
        var settings = Fake<IUserSettingsService>.Create();
        var model = new UserSettingsModel
        {
            LocalSettings = new LocalSettings { IsServer = true },
            ServerTimeInfo = new ServerTimeInfoModel { TimeZone = "No such zone", LocalTime = new DateTime(2026, 1, 1, 14, 0, 0), UtcTime = new DateTime(2026, 1, 1, 12, 0, 0) }
        };
        settings.Fake.On("get_UserSettings", _ => model);
        var clock = new TimeService(settings.Service);

        // With IsServer set and an unknown zone name, the clock runs ahead of UTC by the server's
        // local time minus its UTC time: 14:00 - 12:00 gives 120 minutes.
        Assert.InRange(clock.GetCurrentTime() - DateTime.UtcNow, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(121));

        // Once UseLocalTime answers true, the clock gives this computer's local time to within a
        // second.
        settings.Fake.On("get_UseLocalTime", _ => true);
        Assert.InRange(clock.GetCurrentTime() - DateTime.Now, TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(1));
    }

    [Fact]
    public void SerialRowsWhoseParityAndStopBitListsAreEmptyCompareWithoutThrowing()
    {
        // The empty Parity and StopBits lists are the case under test; each of the other lists
        // holds one value.
        var serial = new SerialOptions { Port = [1], BaudRate = [9600], DataBits = [8], Parity = [], StopBits = [] };
        PLC_SerialInterfaceVm Plc() => new() { PLCInterface = new PLCInterfaceData { Type = "PLC_Serial" }, ReferenceType = new PLCSerial { Serial = serial } };
        PLC_Vn14XXInterfaceVm Vn() => new() { PLCInterface = new PLCInterfaceData { Type = "Vn_14XX" }, ReferenceType = new Vn14XX { Serial = serial } };

        // Two new view models over the same options must compare equal, and Equals must not throw
        // on the empty lists.
        Assert.True(Plc().Equals(Plc()));
        Assert.True(Vn().Equals(Vn()));
    }
}

using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Services;
using Dravavik.Tests.Bootstrapper;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace Dravavik.Tests.Common;

/// <summary>
/// The notification channels NotificationService spreads the event types over, and the server
/// state ServerStatusNotification reports from the socket and the keep-alive.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class NotificationTests
{
    [Fact]
    public async Task ElevenChannelsSpreadEveryEventOverTheChunksThatExist()
    {
        var connected = 0;
        var configured = new List<EventType>();
        IWebSocketAdapter Adapter() => Fake<IWebSocketAdapter>.With(new()
        {
            [nameof(IWebSocketAdapter.Connect)] = _ => { Interlocked.Increment(ref connected); return Task.CompletedTask; },
            [nameof(IWebSocketAdapter.ConfigureEvents)] = a => { lock (configured) configured.AddRange((List<EventType>)a[0]); return null; }
        });
        var container = new UnityContainerExtension();
        container.Instance.RegisterFactory<IWebSocketAdapter>(_ => Adapter());
        ContainerLocator.SetContainerExtension(container);
        var settings = Fake<IAppSettingsProvider>.With(new()
        {
            ["get_" + nameof(IAppSettingsProvider.AppSettingsStream)] = _ => new BehaviorSubject<AppSettings>(new AppSettings { WebSocketChannels = 11 })
        });

        var service = new NotificationService(settings, Adapter(), new LoggerFactory());
        await service.Connect();

        // 69 event types in chunks of 7 make 10 channels, one short of the 11 asked for.
        Assert.Equal(10, connected);
        Assert.Equal(69, configured.Distinct().Count());
    }

    [Fact]
    public async Task AnUpAfterADownIsNotUndoneByTheDownsLateKeepAlive()
    {
        var socket = new Subject<bool?>();
        var keepAlive = new TaskCompletionSource<KeepAliveResponse>();
        var notifications = Fake<INotificationService>.With(new() { ["get_" + nameof(INotificationService.SocketStatus)] = _ => socket });
        var webApiClient = Fake<IWebApiClient>.With(new() { [nameof(IWebApiClient.PostAsync)] = _ => keepAlive.Task });
        var statuses = new List<bool>();
        new ServerStatusNotification(notifications, webApiClient).ServerStatus.Subscribe(statuses.Add);

        await Task.Run(() =>
        {
            socket.OnNext(false);
            socket.OnNext(true);
        });
        // The keep-alive asked for by the "down" fails only after the socket is up again.
        keepAlive.SetResult(null);
        await Task.Delay(200);

        Assert.True(statuses.Last());
    }
}

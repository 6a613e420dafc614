using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Vax.ViewModels;
using Prism.Ioc;
using Xunit;

namespace Dravavik.Tests.Vax;

/// <summary>
/// The VAX panel's address follows the access-control server that NotifyVax events name.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class VaxContentTests
{
    [Fact]
    public void PanelFollowsTheServerEndpointUntilItIsDeleted()
    {
        var events = new Subject<SystemEvent>();
        var (notifications, fake) = Fake<INotificationService>.Create();
        // Subscribe hands back the subject only for NotifyVax and null for any other event type.
        fake.On(nameof(INotificationService.Subscribe), args => (EventType)args[0] == EventType.NotifyVax ? events : null);
        var vm = new VaxContentVm(notifications);

        events.OnNext(new SystemEvent
        {
            SourceType = SourceType.Vax,
            ExtraData = [new KeyValue { Key = "Object", Value = """{"Data":{"EndPoint":{"Host":"vax.local","Port":8443}}}""" }]
        });
        Assert.Equal(("https://vax.local:8443/index.html", true), (vm.Url, vm.IsEnabled));

        // Events of other sources, and payloads without an endpoint, change nothing.
        events.OnNext(new SystemEvent { SourceType = SourceType.Device, Operation = EventOperation.Deleted });
        // This Vax payload has Data but no EndPoint, so the earlier address stays.
        events.OnNext(new SystemEvent { SourceType = SourceType.Vax, ExtraData = [new KeyValue { Key = "Object", Value = """{"Data":{}}""" }] });
        Assert.Equal(("https://vax.local:8443/index.html", true), (vm.Url, vm.IsEnabled));

        // Deletion disables the panel; only IsEnabled is checked afterwards.
        events.OnNext(new SystemEvent { SourceType = SourceType.Vax, Operation = EventOperation.Deleted });
        Assert.False(vm.IsEnabled);
    }
}

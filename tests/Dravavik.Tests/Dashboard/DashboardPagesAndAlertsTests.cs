/*
 * Builds DashboardVm, DashboardNotificationService and SummaryVm over faked services, then pushes
 * events through Rx subjects to see what each one publishes or shows. The constructor puts a fresh
 * Unity container, holding a logger factory with a faked audit logger, into the static
 * ContainerLocator. That shared locator is why the class belongs to the ContainerLocator
 * collection, and xUnit does not run tests of one collection in parallel. The notification tests
 * wait for the first health payload with a ten-second timeout, so a missing event fails the test
 * rather than hanging it.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels;
using Dravavik.Dashboard.ViewModels.ActivityMapping;
using Dravavik.Dashboard.ViewModels.RecordingServer.Statistics;
using Dravavik.Tests.Bootstrapper;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;
using IDashboardNotificationService = Dravavik.Dashboard.Contracts.IDashboardNotificationService;
using DashboardNotificationService = Dravavik.Dashboard.Services.DashboardNotificationService;

namespace Dravavik.Tests.Dashboard;

/// <summary>
/// The dashboard's page list loads a page each time it is picked, and the security alerts that the
/// server sends reach the cyber-security health list.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class DashboardPagesAndAlertsTests
{
    public DashboardPagesAndAlertsTests()
    {
        // xUnit creates a new instance for each test, so each test gets its own container and no
        // registrations carry over through the static locator.
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance(Fake<ILoggerFactory>.With(new()
        {
            [nameof(ILoggerFactory.GetAuditLogger)] = _ => Fake<IAuditLogger>.Create().Service
        }));
        ContainerLocator.SetContainerExtension(container);
    }

    [Fact]
    public void PickingAPageAgainLoadsItAgain()
    {
        var loads = 0;
        // The faked GetActivitiesAsync counts its calls and returns null; the count is the only
        // thing the test reads.
        var calendar = new ActivityMappingVm(Fake<IActivityMappingService>.With(new()
        {
            [nameof(IActivityMappingService.GetActivitiesAsync)] = _ => { loads++; return null; }
        }));
        var other = new ActivityMappingVm(Fake<IActivityMappingService>.Create().Service);
        var dashboard = new DashboardVm(Fake<ILicenseService>.Create().Service, Fake<IDashboardNotificationService>.Create().Service,
            Fake<IDashboardModuleService>.Create().Service, Fake<IActivityMappingService>.Create().Service) { ContentVms = [calendar, other] };

        // Picking calendar, then other, then calendar again should load calendar once per pick,
        // giving two; other has a separate fake that is not counted.
        foreach (var page in new ContentVm[] { calendar, other, calendar })
        {
            dashboard.SelectContentCommand.Execute(page);
        }

        Assert.Equal(2, loads);
        Assert.Equal((true, false, calendar), (calendar.IsSelected, other.IsSelected, dashboard.SelectedContentVm));
    }

    [Fact]
    public async Task UserAlertReachesTheSecurityHealthList()
    {
        var alerts = new Subject<SystemEvent>();
        // Only the subscription for DefaultUserPasswordAlert gets the subject; every other event
        // type gets a stream that never fires, so no other event can produce the payload.
        var notifications = Fake<INotificationService>.With(new()
        {
            [nameof(INotificationService.Subscribe)] = args => (EventType)args[0] == EventType.DefaultUserPasswordAlert ? alerts : Observable.Never<SystemEvent>()
        });
        var service = new DashboardNotificationService(notifications, Fake<IAuthService>.Create().Service,
            Fake<IResourceService>.Create().Service, Fake<IAppVersionHandler>.Create().Service);
        // The test subscribes before pushing the event, because a Subject does not replay and an
        // event sent earlier would be lost.
        var payload = service.SubscribeHealthStatus(ResourceCategory.Security).FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        // A server-wide source (an application server category by source) is listed under Security.
        alerts.OnNext(new SystemEvent { EventType = EventType.DefaultUserPasswordAlert, EventState = EventState.Warning, SourceType = SourceType.System, SourceId = Guid.NewGuid() });

        var alert = (await payload).NotificationModelList().Single();
        Assert.Equal((EventType.DefaultUserPasswordAlert, ResourceCategory.Security, "Warning"),
            (alert.SystemEvent.EventType, alert.ResourceCategory, alert.WarningType.ToString()));
    }

    [Fact]
    public async Task RecorderAlertsStillArriveAfterOneWhoseRecorderIdIsNoGuid()
    {
        var nvr = new Nvr { Id = Guid.NewGuid(), ServerSubType = ServerSubType.Remote };
        var errors = new Subject<SystemEvent>();
        var notifications = Fake<INotificationService>.With(new()
        {
            [nameof(INotificationService.Subscribe)] = args => (EventType)args[0] == EventType.RecordingError ? errors : Observable.Never<SystemEvent>()
        });
        // The recorder stream yields one remote recorder, the one whose id the second event
        // carries.
        var resources = Fake<IResourceService>.With(new() { ["get_" + nameof(IResourceService.NvrStream)] = _ => Observable.Return(new List<Nvr> { nvr }) });
        var service = new DashboardNotificationService(notifications, Fake<IAuthService>.Create().Service, resources, Fake<IAppVersionHandler>.Create().Service);
        var payload = service.SubscribeHealthStatus(ResourceCategory.NVR).FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

        // A recorder-category source other than the recorder names its recorder in the second
        // extra value; this one holds no id, so the event belongs to no listed recorder.
        errors.OnNext(new SystemEvent { EventType = EventType.RecordingError, EventState = EventState.Warning, SourceType = SourceType.ServerLicense, SourceId = Guid.NewGuid(),
            ExtraData = [new KeyValue { Key = "Server", Value = "main" }, new KeyValue { Key = "NvrId", Value = "main" }] });
        // This second event comes from the recorder itself and must still reach the payload after
        // the first event, whose second extra value is not a GUID.
        errors.OnNext(new SystemEvent { EventType = EventType.RecordingError, EventState = EventState.Warning, SourceType = SourceType.NVR, SourceId = nvr.Id });

        // FirstAsync takes the first payload published, so this passes only if the first event
        // produced no payload of its own.
        Assert.Equal(nvr.Id, (await payload).NotificationModel.SystemEvent.SourceId);
    }

    [Fact]
    public void WarmStandbyShowsTheRecorderItBacksUp()
    {
        var primary = new Nvr { Id = Guid.NewGuid(), ServerSubType = ServerSubType.NVR, EndPoint = new() { Host = "10.0.0.5" } };
        var standby = new Nvr { Id = Guid.NewGuid(), ServerSubType = ServerSubType.RedundancyNvr };
        var failovers = new Subject<SystemEvent>();
        var summary = new SummaryVm(Fake<IResourceService>.With(new() { ["get_" + nameof(IResourceService.NvrStream)] = _ => Observable.Return(new List<Nvr> { primary, standby }) }),
            Fake<INvrService>.Create().Service, Fake<IAuthZService>.Create().Service,
            Fake<IRecordingFailoverService>.With(new() { ["get_" + nameof(IRecordingFailoverService.RecordingFailoverStream)] = _ => failovers }),
            Fake<IResourceNotificationService>.Create().Service);
        // The row carries the standby's NvrId, which matches the SourceId of the failover event
        // below.
        var row = new StatisticsItemVm { NvrId = standby.Id, RedundantType = RedundantType.WarmStandby, AllocatedSize = 1 };
        summary.NvrStatsCollectionData.Add(row);

        // The standby's open event names the primary recorder it now records for.
        failovers.OnNext(new SystemEvent { SourceId = standby.Id, EventState = EventState.Open, Time = DateTime.Now,
            ExtraData = [new KeyValue { Key = "NvrId", Value = primary.Id.ToString() }] });

        // The status names the primary by the host of its endpoint, found through the NvrId extra
        // value; note the two spaces after Recording.
        Assert.Equal("Recording  (Actively backing up NVR: 10.0.0.5)", row.Status);
    }
}

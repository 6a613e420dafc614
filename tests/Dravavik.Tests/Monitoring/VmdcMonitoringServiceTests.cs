/*
 * Drives VmdcMonitoringService with fakes. Notify calls on the VMDC service are recorded in _sent,
 * the login status comes from a subject, and logout is signalled through a real EventAggregator.
 * The first test follows one monitor through a VMDC broadcast, a logout and a new login. It checks
 * the message, its payload and the flags set on the monitor's VmdcExtraData. The second test
 * checks that a null monitor sends nothing.
 */
using System.Reactive.Subjects;
using Prism.Events;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Services;
using Dravavik.Monitoring.Services;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Monitoring;

public class VmdcMonitoringServiceTests
{
    private readonly List<(VmdcMessage Message, MonitorInfoRequest Target)> _sent = new();
    private readonly Subject<bool> _loginStatus = new();
    private readonly EventAggregator _events = new();
    private readonly VmdcMonitoringService _service;

    /// <summary>
    /// xUnit builds a new instance for each test, so _sent starts empty and the service is fresh
    /// every time.
    /// </summary>
    public VmdcMonitoringServiceTests()
    {
        var (vmdcService, vmdc) = Fake<IVmdcService>.Create();
        // Records the message and target of each Notify call and completes at once, so the
        // service's send never waits.
        vmdc.On("Notify", args => { _sent.Add(((VmdcMessage)args[0], (MonitorInfoRequest)args[1])); return Task.CompletedTask; });
        var (authService, auth) = Fake<IAuthService>.Create();
        auth.On("get_LoginStatusStream", _ => _loginStatus);
        _service = new VmdcMonitoringService(vmdcService, new LoggerFactory(), authService, _events);
    }

    [Fact]
    public void BroadcastsTheMonitorStateAndMarksItDeletedWhileLoggingOut()
    {
        var monitor = new MonitorInfoRequest { GridId = 2, DetachedViewId = "view-1" };

        _service.NotifyVmdcState(VmdcState.VMDC, monitor, allowDrop: true);

        var (message, target) = Assert.Single(_sent);
        Assert.Same(monitor, target);
        Assert.Equal(CommandType.Broadcast, message.CommandType);
        Assert.Equal(VmdcCommands.Broadcast_State_Change, message.VmdcCommand);
        var payload = Assert.IsType<VmdcStateChangePayload>(message.VmdcPayload);
        // The payload copies the grid id and DetachedViewId from the monitor, and the allowDrop
        // argument.
        Assert.Equal((VmdcState.VMDC, 2, "view-1", true), (payload.VmdcState, payload.GridId, payload.ViewId, payload.AllowDrop));
        Assert.True(monitor.VmdcExtraData.IsVmdc);
        Assert.False(monitor.VmdcExtraData.Isdeleted);

        // Once PreLogoutEvent is published, even an Active state marks the monitor deleted and
        // clears IsVmdc.
        _events.GetEvent<PreLogoutEvent>().Publish();
        _service.NotifyVmdcState(VmdcState.Active, monitor);
        Assert.True(monitor.VmdcExtraData.Isdeleted);
        Assert.False(monitor.VmdcExtraData.IsVmdc);

        // A new login ends that mode. Deleted_Monitor still sets Isdeleted, but Passive now clears
        // it.
        _loginStatus.OnNext(true);
        _service.NotifyVmdcState(VmdcState.Deleted_Monitor, monitor);
        Assert.True(monitor.VmdcExtraData.Isdeleted);
        _service.NotifyVmdcState(VmdcState.Passive, monitor);
        Assert.False(monitor.VmdcExtraData.Isdeleted);
    }

    [Fact]
    public void SendsNothingWithoutAMonitor()
    {
        // A null monitor is ignored rather than sent with no target.
        _service.NotifyVmdcState(VmdcState.Active, null);

        Assert.Empty(_sent);
    }
}

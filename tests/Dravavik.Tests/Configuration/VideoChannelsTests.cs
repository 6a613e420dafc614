/*
 * Tests the video-channel settings: how ScheduleManager hands out schedule locks to recording
 * plans, how a channel settings tab follows the server's status, and how recording plans dispose
 * and build motion conditions. Two stubs stand in for the services. Schedules publishes a fixed
 * schedule list once, and ServerStatus lets a test push connection changes.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class VideoChannelsTests
{
    /// <summary>
    /// A single camera model shared by the tests, with an id drawn once per test run.
    /// </summary>
    private static readonly ResourceModel Camera = new() { Id = Guid.NewGuid(), Name = "Cam" };

    /// <summary>The server's schedules, as IScheduleService publishes them.</summary>
    private sealed class Schedules(params Schedule[] schedules) : IScheduleService
    {
        /// <summary>
        /// Observable.Return emits the list once and completes. Only this member carries data, so
        /// any code path that calls one of the throwing members below fails the test.
        /// </summary>
        public IObservable<List<Schedule>> SchedulesStream => Observable.Return(schedules.ToList());
        public void LoadResources() { }
        public void ClearResources() { }
        public Task<ScheduleResponse> CreateSchedule(ScheduleModel createSchedule) => throw new NotSupportedException();
        public Task<bool> UpdateSchedule(ScheduleModel createSchedule, Guid scheduleId) => throw new NotSupportedException();
        public Task<bool> DeleteSchedule(Guid scheduleId) => throw new NotSupportedException();
        public Task<Schedule> GetScheduleById(Guid scheduleId) => throw new NotSupportedException();
    }

    private sealed class ServerStatus : IServerStatusNotifier
    {
        /// <summary>
        /// A BehaviorSubject replays its latest value, so a new subscriber sees the server as up at
        /// once. The tests then push false and true through OnNext.
        /// </summary>
        public BehaviorSubject<bool> Status { get; } = new(true);
        IObservable<bool> IServerStatusNotifier.ServerStatus => Status;
        /// <summary>
        /// Never emits, so no upgrade event reaches a subscriber.
        /// </summary>
        public IObservable<Dravavik.Common.Models.Notifications.SystemEvent> ServerUpgradeStatus => Observable.Never<Dravavik.Common.Models.Notifications.SystemEvent>();
    }

    [Fact]
    public void AScheduleOneRecordingPlanHoldsIsFreeForNoOtherPlan()
    {
        var manager = new ScheduleManager(new Schedules(new Schedule { Id = "s1" }, new Schedule { Id = "s2" }));
        Guid plan = Guid.NewGuid(), other = Guid.NewGuid();
        var updates = new List<(string, bool)>();
        manager.OnLockUpdate += (id, locked) => updates.Add((id, locked));

        // the plans list the placeholders around the server's schedules, and never lock them
        Assert.Equal([ScheduleManager.SelectScheduleId, "s1", "s2", ScheduleManager.NewScheduleId], manager.Schedules.Select(v => v.Id));
        manager.Lock(ScheduleManager.NewScheduleId, plan);
        Assert.Null(manager._scheduleMap[ScheduleManager.NewScheduleId]);

        // Moving from no schedule to s1 takes s1 for this plan and raises ("s1", true).
        manager.ExchangeLock(null, plan, "s1");
        // Another plan's lock and unlock on a schedule that is already held leave the holder in
        // place and raise no update.
        manager.Lock("s1", other);
        manager.Unlock("s1", other);
        Assert.Equal(plan, manager._scheduleMap["s1"]);

        // Moving the plan releases s1 before taking s2, which is why the updates end with ("s1",
        // false) and then ("s2", true).
        manager.ExchangeLock("s1", plan, "s2");
        Assert.Null(manager._scheduleMap["s1"]);
        Assert.Equal(plan, manager._scheduleMap["s2"]);
        Assert.Equal([("s1", true), ("s1", false), ("s2", true)], updates);
    }

    [Fact]
    public void ASettingsTabShowsTheRecorderOfflineWhileTheServerIsDown()
    {
        var server = new ServerStatus();
        var tab = new ChannelPropVm(null, null);
        using var visitor = new NvrVideoStrategyVisitor(server);

        // AcceptHost initialises the tab and subscribes it to the server status, whose current
        // true value leaves it connected.
        visitor.AcceptHost(tab, Camera);
        Assert.True(tab.IsSettingInitialised);
        Assert.False(tab.IsNvrDisconnected);

        // Each pushed status sets IsNvrDisconnected to its inverse.
        server.Status.OnNext(false);
        Assert.True(tab.IsNvrDisconnected);
        server.Status.OnNext(true);
        Assert.False(tab.IsNvrDisconnected);
    }

    [Fact]
    public void APlanWithoutAScheduleCanBeDisposed()
    {
        // a plan whose schedule is not among the manager's schedules has none selected
        var plan = new RecordingConfigVm(new ScheduleManager(new Schedules(new Schedule { Id = "s1" })), null);

        // Record.Exception returns null when Dispose throws nothing.
        Assert.Null(Record.Exception(plan.Dispose));
    }

    [Fact]
    public void TickingMotionOnANewPlanAddsAndUntickingRemovesTheChannelsMotionCondition()
    {
        var plan = new RecordingConfigVm(new ScheduleManager(new Schedules(new Schedule { Id = "s1" })), null);
        plan.LoadModel([new VideoStream { Id = Guid.NewGuid() }], Camera);

        // Setting IsMotion adds one condition keyed by the camera id and motion detection, and
        // clearing it removes the condition again.
        plan.IsMotion = true;
        var condition = Assert.Single(plan.RecordingConditions).EventRecordingCondition;
        Assert.Equal((Camera.Id.ToString(), EventType.MotionDetection), (condition.SourceId, condition.EventType));

        plan.IsMotion = false;
        Assert.Empty(plan.RecordingConditions);
    }
}

/*
 * Checks the UIModel that camera tiles hand to the player, for live and recorded video. Register
 * builds a fresh container of fakes around a given resource service. Its player fake appends every
 * UIModel passed to Play to _played, so the tests check both how often Play was called and with
 * what. Live streams come from the fake resource service, while recordings come from a
 * ResourceService that talks to a TestServer.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Persistence;
using Dravavik.Monitoring.ViewModels;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Tests.Common;
using Xunit;

namespace Dravavik.Tests.CommonUI;

/// <summary>
/// Camera tiles build the model they hand to the player: live from the streams the resource
/// service holds, recorded from the recordings and sections the server lists for a time.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class TilePlaybackTests
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test starts with an empty list.
    /// </summary>
    private readonly List<UIModel> _played = [];
    /// <summary>
    /// The same camera ID is used across a test's grids, trees and server routes.
    /// </summary>
    private readonly ResourceModel _camera = new() { Id = Guid.NewGuid(), Name = "Gate", ResourceType = ResourceType.VideoSource };

    /// <summary>The services a tile and a cell resolve; the player adds what it is told to play to <paramref name="played"/>.</summary>
    internal static void Register(IResourceService resourceService, List<UIModel> played)
    {
        // Replaces the shared ContainerLocator, so tiles built afterwards resolve these fakes.
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance<ILoggerFactory>(new LoggerFactory());
        container.Instance.RegisterInstance(resourceService);
        // The UIModel is Play's second argument.
        container.Instance.RegisterInstance(Fake<IPlayerService>.With(new() { ["Play"] = a => { played.Add((UIModel)a[1]); return null; } }));
        container.Instance.RegisterInstance(Fake<IAppSettingsProvider>.With(new() { ["get_AppSettings"] = _ => new AppSettings() }));
        container.Instance.RegisterInstance(Fake<IVmdcService>.Create().Service);
        container.Instance.RegisterInstance(Fake<IVmdcMonitoringService>.Create().Service);
        // The audit logger is registered under the monitoring logger's name only.
        container.Instance.RegisterInstance(LoggerCategory.MonitoringLogger, Fake<IAuditLogger>.Create().Service);
        ContainerLocator.SetContainerExtension(container);
    }

    [Fact]
    public void ACameraOfASavedGridPlaysTheLiveStreamsTheResourceServiceHolds()
    {
        // One stream with separate NVR and device URIs, so a switch to the device source can be
        // observed.
        var streams = new List<StreamingInfoModel> { new() { Id = Guid.NewGuid(), NVR_URI = "rtsp://127.0.0.1/gate", DEVICE_URI = "rtsp://127.0.0.2/gate" } };
        var (resourceService, resources) = Fake<IResourceService>.Create();
        // Stream info is returned only for this camera's ID; any other ID gets null.
        resources.On("get_ResourceStream", _ => Observable.Return(new List<ResourceModel> { _camera }))
            .On("GetLiveStreamingInfo", a => (Guid)a[0] == _camera.Id ? streams : null);
        Register(resourceService, _played);
        var grid = new GridVm(resourceService);
        // One cell, so tile number 1 in the saved state lands in it.
        grid.ResourceContainerVmCollection.Add(new ResourceContainerVm());

        grid.LoadState(new GridVmState { ResourceStates = [new ResourceState { Id = _camera.Id, TileNumber = 1 }] });

        var tile = Assert.IsType<VideoResourceVm>(grid.ResourceContainerVmCollection[0].ResourceVm);
        // Loading the saved grid plays exactly once.
        var played = Assert.Single(_played);
        // The player receives the tile's own UIModel object, not a copy.
        Assert.Same(tile.UIModel, played);
        Assert.Same(streams, played.StreamingInfoModels);
        Assert.Same(streams[0], played.StreamingInfo);
        Assert.Equal((PlayerStates.PlayLive, tile.SessionId, _camera.Id), (played.PlayerState, played.SessionId, played.ResourceId));

        // The strategy visitor's choice of source reaches the player with the same streams.
        tile.Visit(new StrategyModel { StrategyType = StrategyType.CAMERA });
        // Visiting the camera strategy plays a second time.
        Assert.Equal(2, _played.Count);
        // played is still the first object, so the tile changed and replayed the same UIModel.
        Assert.Equal((PlayerStates.SwitchToLive, true), (played.PlayerState, played.IsStreamingFromDevice));

        // Back from a recording, the tile plays the live streams again.
        tile.UIModel = new UIModel { PlayerMode = PlayerMode.Recording };
        // The tile holds a fresh recording model at this point, yet the play is expected to be
        // live again with the held streams.
        tile.SwitchToLiveCommand.Execute();
        Assert.Equal((PlayerStates.SwitchToLive, PlayerMode.Live), (_played[^1].PlayerState, _played[^1].PlayerMode));
        Assert.Same(streams, _played[^1].StreamingInfoModels);
    }

    [Fact]
    public void ACellThatClearsItsCameraLeavesTheTreeAndTheOtherCellPlayingAndTakesTheCameraAgain()
    {
        var (resourceService, resources) = Fake<IResourceService>.Create();
        resources.On("get_ResourceStream", _ => Observable.Return(new List<ResourceModel> { _camera }));
        Register(resourceService, _played);
        var cache = new ResourceVmFactory();
        ((UnityContainerExtension)ContainerLocator.Container).Instance.RegisterInstance<IResourceVmFactory>(cache);
        // The tree item takes its tile from the same factory that the container now serves.
        var treeTile = new ResourceTreeItem(_camera, null, cache).ResourceVm;
        var grid = new GridVm(resourceService);
        grid.ResourceContainerVmCollection.Add(new ResourceContainerVm());
        grid.ResourceContainerVmCollection.Add(new ResourceContainerVm());
        // Both cells show the same camera, which makes two plays.
        grid.LoadState(new GridVmState { ResourceStates = [new ResourceState { Id = _camera.Id, TileNumber = 1 }, new ResourceState { Id = _camera.Id, TileNumber = 2 }] });
        var (cell, other) = (grid.ResourceContainerVmCollection[0], grid.ResourceContainerVmCollection[1]);
        var kept = other.ResourceVm;

        // Clears only the first cell.
        cell.RemoveCommand.Execute(cell.ResourceVm);
        var drop = new DraggableResource { ResourceModel = _camera };
        // Dropping the same camera back must be allowed.
        Assert.True(cell.ChangeResourceCommand.CanExecute(drop));
        cell.ChangeResourceCommand.Execute(drop);

        var tile = Assert.IsType<VideoResourceVm>(cell.ResourceVm);
        // Two plays from loading plus one for the new tile.
        Assert.Equal(3, _played.Count);
        Assert.Same(tile.UIModel, _played[^1]);
        // The new tile, the other cell's tile and the tree tile are three separate objects, so
        // clearing one cell shares no tile with the others.
        Assert.Equal(3, new[] { tile, kept, treeTile }.Distinct().Count());
        Assert.All(new[] { tile, kept, treeTile }, t => Assert.False(t.IsDisposed));
    }

    [Fact]
    public async Task ACameraPlaysItsRecordingFromTheAskedTimeAndNothingWhereNoneIsListed()
    {
        // The recording starts 2 hours ago and is open-ended, so any recent time falls inside it.
        var start = DateTime.UtcNow.AddHours(-2);
        var recording = new RecordingStream { StartTime = start, EndTime = DateTime.MaxValue, RtspUri = "rtsp://127.0.0.1/rec/gate", ServerId = "nvr1" };
        var section = new RecordingSection
        {
            EarliestRecording = start,
            LatestRecording = DateTime.UtcNow,
            RecordingTimeSections = [new RecordingTimeSection { StartTime = start, EndTime = DateTime.UtcNow }]
        };
        var unrecorded = Guid.NewGuid();
        // The server serves this camera's playbacks, an empty list for the unrecorded camera, and
        // a search that returns token t1 and then completed sections under that token.
        using var server = new TestServer((request, _) => request.Url!.AbsolutePath switch
        {
            var p when p == $"/AppServer/api/v1/videos/{_camera.Id}/playbacks" => (200, JsonConvert.SerializeObject(new[] { recording })),
            var p when p == $"/AppServer/api/v1/videos/{unrecorded}/playbacks" => (200, "[]"),
            "/AppServer/api/v1/recording-search" => (200, JsonConvert.SerializeObject(new RecordingSearchQueryResult { SearchToken = "t1" })),
            "/AppServer/api/v1/recording-search/t1" => (200, JsonConvert.SerializeObject(new RecordingDetails { SearchState = "Completed", RecordingSections = [section] })),
            _ => (404, "")
        });
        var userSettings = Fake<IUserSettingsService>.With(new() { ["get_UserSettings"] = _ => new UserSettingsModel() });
        // Only the user settings fake is given; the auth and authZ services are null here.
        Register(new ResourceService(TestServer.Join(server.Address).Client, null, userSettings, new LoggerFactory(), null), _played);
        var tile = (VideoResourceVm)_camera.GetResourceVm(isCached: false);

        // A local time 30 minutes ago, inside both the recording and its section.
        var time = DateTime.Now.AddMinutes(-30);
        var model = await tile.ConfigureModelForRecording(time);

        Assert.Equal((PlayerStates.PlaySeekedRecording, PlayerMode.Recording), (model.PlayerState, model.PlayerMode));
        // The seek time is expected in UTC.
        Assert.Equal(time.ToUniversalTime(), model.SeekTime);
        Assert.Equal(recording.RtspUri, model.RecordingStream.RtspUri);
        Assert.Contains("127.0.0.1/rec/gate", model.RecordingUrl);
        // Section times are expected back in local time.
        Assert.Equal(start.ToLocalTime(), Assert.Single(model.RecordingSectionsInfo).StartTime);

        var other = (VideoResourceVm)new ResourceModel { Id = unrecorded, ResourceType = ResourceType.VideoSource }.GetResourceVm(isCached: false);
        // With no recording listed, no model is built.
        Assert.Null(await other.ConfigureModelForRecording(time));
    }

    [Fact]
    public void ACameraOffersConfigureOnlyWhileTheUserHasTheConfigurationPermission()
    {
        // The fake reads this flag at each call, so changing it changes what the next update
        // reports.
        var allowed = false;
        var permissions = new Subject<bool>();
        Register(Fake<IResourceService>.Create().Service, _played);
        ((UnityContainerExtension)ContainerLocator.Container).Instance.RegisterInstance(
            Fake<IAuthZService>.With(new() { ["get_UpdateStream"] = _ => permissions, ["get_AllowConfiguration"] = _ => allowed }));
        var tile = (VideoResourceVm)_camera.GetResourceVm(isCached: false);

        permissions.OnNext(true);
        // An update while configuration is not allowed leaves it off.
        Assert.False(tile.AllowConfiguration);
        allowed = true;
        permissions.OnNext(true);
        Assert.True(tile.AllowConfiguration);
        tile.Dispose();
        allowed = false;
        permissions.OnNext(true);
        // After Dispose the tile is expected to keep its last value and ignore later updates.
        Assert.True(tile.AllowConfiguration);
    }
}

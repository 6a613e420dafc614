using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A camera tile: plays the camera's UIModel through the player service, live or recorded, and
/// takes the player commands of the toolbar, the PLC keypad and the video wall. Hosts that show a
/// camera in a restricted place (alarm details, search results) set the option commands to null,
/// which hides their buttons.
/// </summary>
public class VideoResourceVm : AVBaseResourceVm
{
    #region Options and commands

    private bool _allowSearch = true;
    public bool AllowSearch { get => _allowSearch; set => SetProperty(ref _allowSearch, value); }

    private bool _canShowCamera360Commands;
    public bool CanShowCamera360Commands { get => _canShowCamera360Commands; set => SetProperty(ref _canShowCamera360Commands, value); }

    private bool _canShowPtzPanControl;
    public bool CanShowPtzPanControl { get => _canShowPtzPanControl; set => SetProperty(ref _canShowPtzPanControl, value); }

    private bool _showMask;
    public bool ShowMask { get => _showMask; set => SetProperty(ref _showMask, value); }

    private bool _isDigitalZoomOn;
    public bool IsDigitalZoomOn { get => _isDigitalZoomOn; set => SetProperty(ref _isDigitalZoomOn, value); }

    /// <summary>
    /// When set, the tile plays what its host gave it and takes no strategy from a visitor.
    /// </summary>
    public bool SuppressVisitor { get; set; }

    private ICommand _ptzPresetsCommand;
    public ICommand PtzPresetsCommand { get => _ptzPresetsCommand; set => SetProperty(ref _ptzPresetsCommand, value); }

    private ICommand _ptzZoomInCommand;
    public ICommand PtzZoomInCommand { get => _ptzZoomInCommand; set => SetProperty(ref _ptzZoomInCommand, value); }

    private ICommand _ptzZoomOutCommand;
    public ICommand PtzZoomOutCommand { get => _ptzZoomOutCommand; set => SetProperty(ref _ptzZoomOutCommand, value); }

    private ICommand _showMasksCommand;
    public ICommand ShowMasksCommand { get => _showMasksCommand; set => SetProperty(ref _showMasksCommand, value); }

    private ICommand _showSearchButtonsCommand;
    public ICommand ShowSearchButtonsCommand { get => _showSearchButtonsCommand; set => SetProperty(ref _showSearchButtonsCommand, value); }

    private ICommand _showVideoInfoCommand;
    public ICommand ShowVideoInfoCommand { get => _showVideoInfoCommand; set => SetProperty(ref _showVideoInfoCommand, value); }

    private ICommand _camera360DisplayViewCommand;
    public ICommand Camera360DisplayViewCommand { get => _camera360DisplayViewCommand; set => SetProperty(ref _camera360DisplayViewCommand, value); }

    private ICommand _camera360PresetsCommand;
    public ICommand Camera360PresetsCommand { get => _camera360PresetsCommand; set => SetProperty(ref _camera360PresetsCommand, value); }

    #endregion

    public override void Build()
    {
        base.Build();
        ShowMasksCommand = new DelegateCommand(() => ApplyMaskSetting(!ShowMask));
        ShowVideoInfoCommand = new DelegateCommand(() => _playerService?.RequestVideoInfo(SessionId));

        // The strategy visitor watches the recorder, remote recorder and camera and tells the tile
        // (Visit) which one to play the live stream from; removed channels have their own.
        if (_aVStrategyVisitor == null)
        {
            AcceptVisitor(Resolve<IAVStrategyVisitor>(ResourceModel.IsRemovedChannel() ? "RemovedCameraStrategyVisitor" : "AvStrategyVisitor"));
        }
        _aVStrategyVisitor?.AcceptHost(this, _logger);
    }

    /// <summary>
    /// Shows the bookmarks of the recording that <paramref name="uiModel"/> plays.
    /// </summary>
    public Task ApplyBookmark(UIModel uiModel)
    {
        if (uiModel != null && UIModel != null && !ReferenceEquals(uiModel, UIModel))
        {
            UIModel.BookmarkDetails = uiModel.BookmarkDetails;
        }
        return Task.CompletedTask;
    }

    public void ApplyMaskSetting(bool showMask)
    {
        ShowMask = showMask;
        _playerService?.ShowMask(SessionId, showMask);
    }

    #region PTZ and PLC keypad

    public void ExecutePlcPanTiltZoomCommand(PanTilt panTilt, float zoom)
    {
        if (ResourceModel == null || panTilt == null) return;
        _resourceService?.SetVideoStreamMove(ResourceModel.Id.ToString(), panTilt.X, panTilt.Y, zoom);
    }

    public void ExecutePtzStopMove()
    {
        if (ResourceModel == null) return;
        _resourceService?.StopVideoStreamMove(ResourceModel.Id.ToString());
    }

    /// <summary>
    /// Moves to the preset with the shortcut number <paramref name="presetNumber"/>, else to the
    /// preset at that (1-based) place in the camera's list.
    /// </summary>
    public async void HandleGoToPreset(int presetNumber)
    {
        if (ResourceModel == null || _resourceService == null) return;
        var sourceId = ResourceModel.Id.ToString();
        var presets = await _resourceService.GetPresets(sourceId, CancellationToken.None);
        var preset = presets?.FirstOrDefault(v => v.ShortcutNumber == presetNumber) ?? presets?.ElementAtOrDefault(presetNumber - 1);
        if (preset != null)
        {
            await _resourceService.SelectPTZPreset(sourceId, preset.PresetToken);
        }
    }

    public void HandlePlcPausePlay()
    {
        if (UIModel == null) return;
        if (UIModel.PlayerState == PlayerStates.Pause)
        {
            UIModel.PlayerState = PlayerStates.UnPause;
            _playerService?.Play(SessionId, UIModel);
        }
        else
        {
            UIModel.PlayerState = PlayerStates.Pause;
            _playerService?.Pause(SessionId, UIModel);
        }
    }

    /// <summary>
    /// A positive speed plays forward, a negative one backward; below 1 in either direction is slow
    /// motion.
    /// </summary>
    public void HandlePlcPlaySpeed(double speed)
    {
        if (UIModel == null || speed == 0) return;
        PlayerSpeed = speed;
        var magnitude = Math.Abs(speed);
        IsOnSlowSpeed = magnitude < 1;
        if (speed > 0)
        {
            if (IsOnSlowSpeed) _playerService?.SlowForward(SessionId, magnitude, UIModel);
            else _playerService?.FastForward(SessionId, magnitude, UIModel);
        }
        else
        {
            if (IsOnSlowSpeed) _playerService?.SlowRewind(SessionId, magnitude, UIModel);
            else _playerService?.FastRewind(SessionId, magnitude, UIModel);
        }
    }

    /// <summary>
    /// Plays the recording from <paramref name="duration"/> (a TimeSpan text such as 00:00:30)
    /// before now.
    /// </summary>
    public async void HandlePlcQuickPlay(string duration, int speed)
    {
        if (!TimeSpan.TryParse(duration, out var span)) return;
        var model = await ConfigureModelForRecording(DateTime.Now.Subtract(span));
        if (model == null) return;
        IsLive = false;
        UIModel = model;
        if (speed != 0) HandlePlcPlaySpeed(speed);
    }

    /// <summary>
    /// A positive direction steps one frame forward, any other one frame back.
    /// </summary>
    public void HandlePlcSingleFrame(int direction)
    {
        if (UIModel == null) return;
        if (direction > 0) _playerService?.StepForward(SessionId, UIModel);
        else _playerService?.StepBackward(SessionId, UIModel);
    }

    #endregion

    #region Video wall (VMDC)

    /// <summary>
    /// The tile's player state as the video wall stores it.
    /// </summary>
    public VmdcPlayerPayload GetPlayerStatePayload() => new VmdcPlayerPayload
    {
        ResourceId = ResourceModel?.Id ?? Guid.Empty,
        ResourceType = ResourceModel?.ResourceType ?? default,
        CellId = LayoutCellNum,
        Speed = PlayerSpeed,
        StartTime = CurrentTime,
        IsOnLoopMode = IsOnLoopMode,
        IsOnSlowSpeed = IsOnSlowSpeed,
        PlayerMode = IsLive ? PlayerMode.Live : PlayerMode.Recording,
        MaskOn = ShowMask,
        IsOnPlaybackMode = IsOnPlaybackMode,
        IsDigitalZoomOn = IsDigitalZoomOn,
        LoopInfo = LoopInfo,
        IsSyncModeOn = DataFabric?.IsSyncModeOn ?? false
    };

    /// <summary>
    /// Takes over the player state that the video wall holds for this tile.
    /// </summary>
    public async void SetPlayerState(VmdcPlayerPayload payload)
    {
        if (payload == null) return;
        ApplyMaskSetting(payload.MaskOn);
        IsDigitalZoomOn = payload.IsDigitalZoomOn;
        IsOnPlaybackMode = payload.IsOnPlaybackMode;
        if (payload.PlayerMode == PlayerMode.Recording)
        {
            var model = await ConfigureModelForRecording(payload.SeekTime > DateTime.MinValue ? payload.SeekTime : payload.StartTime);
            if (model == null) return;
            IsLive = false;
            UIModel = model;
            if (payload.Speed != 0 && payload.Speed != 1) HandlePlcPlaySpeed(payload.Speed);
        }
        LoopInfo = payload.LoopInfo;
    }

    public void HandleBookMarkUpdatedCommand(VmdcResourcePayload payload) => UpdateRecording();

    public void HandleLoopInfoUpdatedCommand(VmdcResourcePayload payload)
    {
        if (payload?.VmdcPlayerPayload != null) LoopInfo = payload.VmdcPlayerPayload.LoopInfo;
    }

    public void HandleRequestMaskingChange(VmdcResourcePayload payload)
    {
        if (payload?.VmdcPlayerPayload != null) ApplyMaskSetting(payload.VmdcPlayerPayload.MaskOn);
    }

    public void HandleToggleMaskRequest(VmdcResourcePayload payload) => ApplyMaskSetting(!ShowMask);

    public void HandleToggleDigitalZoom(VmdcResourcePayload payload) => IsDigitalZoomOn = !IsDigitalZoomOn;

    public void HandleSwitchToLiveCommand(VmdcResourcePayload payload) => ExecuteSwitchToLiveCommand();

    public void HandleView360ChangeChange(VmdcResourcePayload payload)
    {
        if (payload?.VmdcPlayerPayload != null) CanShowCamera360Commands = payload.VmdcPlayerPayload.Camera360Enabled;
    }

    public void HandleVmdcPlayerStateCommand(VmdcResourcePayload payload) => SetPlayerState(payload?.VmdcPlayerPayload);

    public void HandleVmdcPlayerCommand(VmdcResourcePayload payload)
    {
        if (payload?.VmdcPlayerPayload != null) HandlePlcPlaySpeed(payload.VmdcPlayerPayload.Speed);
    }

    /// <summary>
    /// Plays the recording <paramref name="payload"/>'s number of seconds before now.
    /// </summary>
    public async void HandleVmdcPlayFromTime(VmdcPlayFromTimePayload payload)
    {
        if (payload == null) return;
        var model = await ConfigureModelForRecording(DateTime.Now.AddSeconds(-payload.PlayFromTime));
        if (model == null) return;
        IsLive = false;
        UIModel = model;
    }

    public void HandlePlayerStateRequestCommand(VmdcResourceRequestPayload payload) => NotifySyncState(notifyState: true);

    public void HandleStateRequestCommand(VmdcResourceRequestPayload payload) => NotifyVmdcState();

    #endregion

    #region Overrides

    /// <summary>
    /// The strategy visitor found another source for the live stream; a tile whose host set
    /// SuppressVisitor keeps what it plays.
    /// </summary>
    public override void Visit(StrategyModel strategyModel)
    {
        if (SuppressVisitor || strategyModel == null || !IsLive)
        {
            return;
        }
        SwitchToLiveStream(strategyModel.StrategyType);
    }

    public override void SwitchToLiveStream(StrategyType strategyType)
    {
        if (UIModel == null) return;
        UIModel.PlayerState = PlayerStates.SwitchToLive;
        UIModel.IsStreamingFromDevice = strategyType == StrategyType.CAMERA;
        Play();
    }

    /// <summary>
    /// The live model with the video streams the resource service holds for the source.
    /// </summary>
    public override async Task<UIModel> ConfigureModelForRecordingLive(CancellationToken token = default)
    {
        var model = await base.ConfigureModelForRecordingLive(token);
        model.StreamingInfoModels = _resourceService?.GetLiveStreamingInfo(model.ResourceId);
        model.StreamingInfo = model.StreamingInfoModels?.FirstOrDefault();
        return model;
    }

    protected override async Task RefreshRecordingStreams()
    {
        if (ResourceModel == null || _resourceService == null) return;
        UpdateRecordingStreamList(await _resourceService.GetRecordingStreamList(ResourceModel.Id));
    }

    /// <summary>
    /// Removed channels, which the resource service no longer lists, take their streams from the
    /// recording alone.
    /// </summary>
    protected override UIModel GetUiModel(RecordingStream recordingStream, DateTime recordingStartTime,
        List<RecordingSection> recSections, bool isForward = true)
    {
        var model = GetRecordingModel(recordingStream, recordingStartTime, recSections);
        model.RecordingInfoModel = _resourceService.GetRecordingStreamingInfo(recordingStream);
        model.StreamingInfoModels = ResourceModel.IsRemovedChannel()
            ? _resourceService.GetRemovedChannelRecStreamingUri(recordingStream)
            : _resourceService.GetRecordingStreamUri(ResourceModel.Id, recordingStream);
        return model;
    }

    protected override void ExecuteStopVideoCommand()
    {
        _playerService?.Stop(SessionId);
        if (UIModel != null) UIModel.PlayerState = PlayerStates.Stop;
    }

    protected override void ExecuteMaskUnMaskVideoCommand() => ApplyMaskSetting(!ShowMask);

    public override void Dispose()
    {
        if (IsDisposed) return;
        _playerService?.Stop(SessionId);
        _aVStrategyVisitor?.Dispose();
        base.Dispose();
    }

    #endregion

    protected override void Play()
    {
        base.Play();
        _playerService?.Play(SessionId, UIModel);
    }
}

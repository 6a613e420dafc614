/*
 * Plays one audio source through the player service, keyed by SessionId. Play chooses live or
 * recorded playback from IsLive, and recorded models are the base recording model plus the
 * resource service's audio recording info. Stopping only pauses the session and sets the model's
 * state to Stop, while Dispose releases the session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// An audio tile: plays the source's UIModel through the player service, live or recorded, with
/// mute. Hosts that show it in a restricted place set the option commands to null.
/// </summary>
public class AudioResourceVm : AVBaseResourceVm
{
    /// <summary>
    /// The level restored on unmute; it starts at 1 and nothing here changes it, so unmuting sends
    /// 1.
    /// </summary>
    private double _volume = 1;

    private bool _isMuted;
    public bool IsMuted { get => _isMuted; set => SetProperty(ref _isMuted, value); }

    private ICommand _muteVolumeCommand;
    public ICommand MuteVolumeCommand { get => _muteVolumeCommand; set => SetProperty(ref _muteVolumeCommand, value); }

    public override void Build()
    {
        base.Build();
        MuteVolumeCommand = new DelegateCommand(ToggleMute);
    }

    protected override void ExecuteStopVideoCommand()
    {
        _playerService?.PauseAudio(SessionId);
        if (UIModel != null) UIModel.PlayerState = PlayerStates.Stop;
    }

    public override void Dispose()
    {
        // A second call returns here, so the audio session is released only once.
        if (IsDisposed) return;
        _playerService?.ReleaseAudio(SessionId);
        base.Dispose();
    }

    /// <summary>
    /// The live model with the audio stream the resource service holds for the source.
    /// </summary>
    public override async Task<UIModel> ConfigureModelForRecordingLive(CancellationToken token = default)
    {
        var model = await base.ConfigureModelForRecordingLive(token);
        // Adds the audio stream the resource service holds for the model's ResourceId to the live
        // model the base builds.
        model.AudioStreamingInfo = _resourceService?.GetAudioStreamInfo(model.ResourceId);
        return model;
    }

    protected override async Task RefreshRecordingStreams()
    {
        // Without a resource or a resource service, the recording stream list is left as it is.
        if (ResourceModel == null || _resourceService == null) return;
        UpdateRecordingStreamList(await _resourceService.GetAudioRecordingStreamList(ResourceModel.Id));
    }

    protected override UIModel GetUiModel(RecordingStream recordingStream, DateTime recordingStartTime,
        List<RecordingSection> recSections, bool isForward = true)
    {
        var model = GetRecordingModel(recordingStream, recordingStartTime, recSections);
        model.AudioRecordingInfo = _resourceService.GetAudioRecordingStreamInfo(recordingStream);
        return model;
    }

    /// <summary>
    /// Flips IsMuted first, then sends the matching level: muted sends 0, unmuted sends _volume.
    /// </summary>
    private void ToggleMute()
    {
        IsMuted = !IsMuted;
        _playerService?.AudioVolumeChange(IsMuted ? 0 : _volume, SessionId);
    }

    protected override void Play()
    {
        base.Play();
        if (IsLive) _playerService?.PlayAudio(UIModel);
        else _playerService?.PlayAudioRecording(UIModel, true);
    }
}

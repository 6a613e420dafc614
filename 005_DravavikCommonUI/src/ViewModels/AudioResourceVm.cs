using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// An audio tile: plays the source's UIModel through the player service, live or recorded, with
/// mute. Hosts that show it in a restricted place set the option commands to null.
/// </summary>
public class AudioResourceVm : AVBaseResourceVm
{
    private double _volume = 1;

    public AudioResourceVm()
    {
        SessionId = UniqueID.ToString();
    }

    private bool _canShowCameraOptions = true;
    public bool CanShowCameraOptions { get => _canShowCameraOptions; set => SetProperty(ref _canShowCameraOptions, value); }

    private bool _canTogglePlaybackMode = true;
    public bool CanTogglePlaybackMode { get => _canTogglePlaybackMode; set => SetProperty(ref _canTogglePlaybackMode, value); }

    private bool _isMuted;
    public bool IsMuted { get => _isMuted; set => SetProperty(ref _isMuted, value); }

    private ICommand _configurationCommand;
    public ICommand ConfigurationCommand { get => _configurationCommand; set => SetProperty(ref _configurationCommand, value); }

    private ICommand _muteVolumeCommand;
    public ICommand MuteVolumeCommand { get => _muteVolumeCommand; set => SetProperty(ref _muteVolumeCommand, value); }

    private ICommand _playbackModeCommand;
    public ICommand PlaybackModeCommand { get => _playbackModeCommand; set => SetProperty(ref _playbackModeCommand, value); }

    public override void Build()
    {
        base.Build();
        _resourceService = Resolve<IResourceService>();
        _canShowRecordingLine = true;
        ConfigurationCommand = NavigateToConfigurationCommand;
        PlaybackModeCommand = new DelegateCommand(() => IsOnPlaybackMode = !(IsOnPlaybackMode ?? false));
        MuteVolumeCommand = new DelegateCommand(ToggleMute);
    }

    public override void Activate()
    {
        base.Activate();
        if (UIModel != null)
        {
            Play();
        }
    }

    public override void OnUIModelChanged()
    {
        if (UIModel != null && IsReady)
        {
            Play();
        }
    }

    /// <summary>
    /// The live audio of the source.
    /// </summary>
    public override Task<UIModel> ConfigureModelForRecordingLive(CancellationToken token = default)
    {
        IsLive = true;
        return Task.FromResult(new UIModel { PlayerState = PlayerStates.PlayLive, SessionId = SessionId, ResourceId = ResourceModel?.Id ?? Guid.Empty, Speed = 1 });
    }

    public override ExportResourceVm GetExportableVm() => ExportableResource(ResourceModel);

    protected override void ExecuteStopVideoCommand()
    {
        _playerService?.PauseAudio(SessionId);
        if (UIModel != null) UIModel.PlayerState = PlayerStates.Stop;
    }

    protected override void ExecuteSwitchToLiveCommand()
    {
        IsLive = true;
        IsOnPlaybackMode = false;
        PlayerSpeed = 1;
        if (UIModel == null) return;
        UIModel.PlayerState = PlayerStates.SwitchToLive;
        Play();
    }

    public override void Dispose()
    {
        if (IsDisposed) return;
        _playerService?.ReleaseAudio(SessionId);
        base.Dispose();
    }

    private void ToggleMute()
    {
        IsMuted = !IsMuted;
        _playerService?.AudioVolumeChange(IsMuted ? 0 : _volume, SessionId);
    }

    private void Play()
    {
        UIModel.SessionId = SessionId;
        UIModel.ResourceId = ResourceModel?.Id ?? Guid.Empty;
        if (IsLive) _playerService?.PlayAudio(UIModel);
        else _playerService?.PlayAudioRecording(UIModel, true);
    }
}

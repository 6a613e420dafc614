using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// An audio tile: plays the source's UIModel through the player service, live or recorded, with
/// mute. Hosts that show it in a restricted place set the option commands to null.
/// </summary>
public class AudioResourceVm : AVBaseResourceVm
{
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
        if (IsDisposed) return;
        _playerService?.ReleaseAudio(SessionId);
        base.Dispose();
    }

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

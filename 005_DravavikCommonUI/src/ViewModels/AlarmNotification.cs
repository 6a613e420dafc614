using System.Threading;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// The alarm indication of the monitoring window: shown in the shell (through AlarmTriggerEvent)
/// with a looping chime while the user settings ask for it, and dismissed by the user, by opening
/// the alarm tab, or after the settings' Timer (in minutes) when auto-dismiss is on.
/// </summary>
public class AlarmNotification : LocaleVm
{
    private readonly IUserSettingsService _userSettingsService;
    private readonly IChimeService _chimeService;
    private readonly IEventAggregator _eventAggregator;
    private CancellationTokenSource _chime;
    private CancellationTokenSource _autoDismiss;
    private ICommand _dismissNotificationCommand;
    private ICommand _switchToAlarmTabCommand;

    public event Action OnAutoDismiss;
    public event Action SwitchToAlarmTab;

    public AlarmNotification(IUserSettingsService userSettingsService, IChimeService chimeService, IEventAggregator eventAggregator)
    {
        _userSettingsService = userSettingsService;
        _chimeService = chimeService;
        _eventAggregator = eventAggregator;
    }

    public ICommand DismissNotificationCommand => _dismissNotificationCommand ??= new DelegateCommand(Dismiss);

    public ICommand SwitchToAlarmTabCommand => _switchToAlarmTabCommand ??= new DelegateCommand(() =>
    {
        Dismiss();
        SwitchToAlarmTab?.Invoke();
    });

    /// <summary>
    /// Shows the indication for a new alarm, unless the user settings turn indications off.
    /// </summary>
    public void Notify()
    {
        var settings = _userSettingsService.UserSettings?.LocalSettings;
        if (settings?.IsShowAndSoundAlarmIndications != true)
            return;
        Dismiss();
        _eventAggregator.GetEvent<AlarmTriggerEvent>().Publish(this);
        _chime = _chimeService.PlayLoop(ChimeType.Alarm);
        if (settings.IsAlarmIndicationAutoDismiss)
        {
            var autoDismiss = _autoDismiss = new CancellationTokenSource();
            Task.Delay(TimeSpan.FromMinutes(Math.Max(1, settings.Timer)), autoDismiss.Token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                    return;
                Dismiss();
                OnAutoDismiss?.Invoke();
            });
        }
    }

    private void Dismiss()
    {
        _autoDismiss?.Cancel();
        _autoDismiss = null;
        _chime?.Cancel();
        _chime = null;
        _eventAggregator.GetEvent<AlarmTriggerEvent>().Publish(null);
    }
}

using Prism.Events;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Carries the alarm indication to show in the shell; null hides it.
/// </summary>
public class AlarmTriggerEvent : PubSubEvent<AlarmNotification>
{
}

using Prism.Events;

namespace Dravavik.Common.Models.App;

/// <summary>
/// Published when the alarm tab closes, so the strip it was detached from takes alarms again.
/// </summary>
public class AlarmViewClosedEvent : PubSubEvent
{
}

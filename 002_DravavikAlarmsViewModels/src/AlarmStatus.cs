namespace Dravavik.Alarms.ViewModels
{
    /// <summary>
    /// The alarm status ids the alarm actions send.
    /// </summary>
    public enum AlarmStatus
    {
        AlarmInProgress = 2,
        Closed = 3
    }
}

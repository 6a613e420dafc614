namespace Dravavik.Alarms.ViewModels
{
    /// <summary>
    /// The alarm action ids the alarm actions send; assigning is action 2 (AlarmsAssignToVm).
    /// </summary>
    public enum AlarmActionEvent
    {
        ProceduralAck = 3,
        AckClosed = 4
    }
}

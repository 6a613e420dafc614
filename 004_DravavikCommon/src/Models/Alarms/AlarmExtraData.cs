namespace Dravavik.Common.Models.Alarms;

/// <summary>
/// The settings of an alarm rule that travel with each alarm: who handles it, what it shows and
/// how it escalates or expires.
/// </summary>
public class AlarmExtraData : BaseAlarmExtraData
{
    public int Priority { get; set; }
    public bool IsAllEvents { get; set; }
    public string ProcedureId { get; set; }

    /// <summary>
    /// Ids of the resources shown with the alarm.
    /// </summary>
    public string[] RelatedResources { get; set; }

    /// <summary>
    /// Related resources of an imported alarm, as the import sheet names them.
    /// </summary>
    public string[] ResourceIPs { get; set; }

    /// <summary>
    /// Ids of the roles the alarm is assigned to.
    /// </summary>
    public string[] Roles { get; set; }
    public List<User> Users { get; set; }

    /// <summary>
    /// Seconds of recording shown before the alarm started.
    /// </summary>
    public int PreAlarmPlayback { get; set; }
    public bool AllowClosingwoHandling { get; set; }
    public bool EscalateAlarm { get; set; }
    public string EscalateTime { get; set; }
    public bool Expiration { get; set; }
    public string ExpirationTime { get; set; }
}

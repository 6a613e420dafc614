/*
 * ActiveAlarm pairs an alarm configuration ID with its count of active alarms, and
 * BulkAlarmDataModel is one spreadsheet row of bulk alarm data.
 */
using Dravavik.Common.Models.Alarms;
using Ganss.Excel;

namespace Dravavik.Configuration.Models;

public class ActiveAlarm
{
    public string AlarmConfigurationID { get; set; }
    public int ActiveAlarmCount { get; set; }
}

public class BulkAlarmDataModel
{
    /// <summary>
    /// Ganss.Excel maps each property to the named column header for both reading and writing a
    /// sheet, so "Related Resources" fills ReleatedResource.
    /// </summary>
    [Column("Alarm Name", MappingDirections.Both)]
    public string AlarmName { get; set; }
    [Column("Event Name", MappingDirections.Both)]
    public string EventName { get; set; }

    [Column("Triggering Resource", MappingDirections.Both)]
    public string TriggeringResource { get; set; }

    [Column("Event Text", MappingDirections.Both)]
    public string EventText { get; set; }

    [Column("Related Resources", MappingDirections.Both)]
    public string ReleatedResource { get; set; }

    [Column("User Role", MappingDirections.Both)]
    public string UserRole { get; set; }

    [Column("User Name", MappingDirections.Both)]
    public string UserName { get; set; }

}

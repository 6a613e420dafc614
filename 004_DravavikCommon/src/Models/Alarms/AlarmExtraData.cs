namespace Dravavik.Common.Models.Alarms;

public class AlarmExtraData
{
}

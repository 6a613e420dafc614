/*
 * Holds a batch of alarm history rows and a final-result flag.
 */
namespace Dravavik.Common.Models.Alarms
{
    public class AlarmDetailsPayload
    {
        public AlarmHistory[] AlarmHistoryResult { get; set; }
        public bool IsFinalResult { get; set; }
    }
}

/*
 * Carries an alarm-detail query made of an Ids string and an integer input type.
 */
namespace Dravavik.Common.Models.Alarms
{
    public class AlarmAdditionalInfoQuery
    {
        public string Ids { get; set; }
        public int InputType { get; set; }
    }
}

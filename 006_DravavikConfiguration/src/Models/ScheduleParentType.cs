/*
 * Schedule parent kinds; the member named Default is 3, not the zero value.
 */
namespace Dravavik.Configuration.Models
{
    public enum ScheduleParentType
    {
        Alarm,
        Archive,
        CloudStorageFifo,
        Default
    }
}

/*
 * Repeat kinds kept apart from Models.ScheduleType, whose members and numbering differ.
 */
namespace Dravavik.Configuration.Helper
{
    public enum ScheduleType
    {
        Never,
        Weekly,
        Monthy,
        Yearly
    }
}

/*
 * Weekdays numbered from Monday as 0, unlike the Sunday-first numbering of System.DayOfWeek.
 */
namespace Dravavik.Configuration.Helper
{
    public enum DaysOfWeek
    {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}

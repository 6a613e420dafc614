/*
 * Occurrence of a weekday within a month, numbered 1 to 5; 0 is unnamed.
 */
namespace Dravavik.Configuration.Helper
{
    public enum WeekDaySpecification
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }
}

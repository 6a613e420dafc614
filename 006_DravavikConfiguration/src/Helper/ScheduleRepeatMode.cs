/*
 * Schedule repeat choices; Daily is 0, so it is the default value.
 */
namespace Dravavik.Configuration.Helper
{
    public enum ScheduleRepeatMode
    {
        Daily,
        Weekly,
        Monthly,
        Yearly,
        Never
    }
}

/*
 * Pairs a display key with the day code written into cron day lists.
 */
namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

using Dravavik.Common.UI.ViewModels;

public class WeekDay
{
    public string DisplayKey { get; set; }
    public string Value { get; set; }
}

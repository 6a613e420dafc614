/*
 * Maps a repeat mode to the matching period view model, building the weekly, monthly or yearly
 * variant and falling back to the never-repeating one for any other mode value.
 */
namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

public class PeriodConfigFactory
{
    public static PeriodConfigVm GetPeriodConfigVm(ScheduleRepeatMode selectedScheduleMode, int id, SchedulePeriod period)
    {
        return selectedScheduleMode switch
        {
            ScheduleRepeatMode.Weekly => new WeeklyPeriodConfigVm(id, period),
            ScheduleRepeatMode.Monthly => new MonthlyPeriodConfigVm(id, period),
            ScheduleRepeatMode.Yearly => new YearlyPeriodConfigVm(id, period),
            _ => new NeverPeriodConfigVm(id, period)
        };
    }
}

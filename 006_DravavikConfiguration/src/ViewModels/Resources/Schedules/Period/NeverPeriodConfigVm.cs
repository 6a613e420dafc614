/*
 * Holds a one-time schedule period by writing its single start moment into a cron string with an
 * explicit year, and by parsing that string back into From and To. To is From plus the stored ISO
 * duration. LoadModel turns change tracking off while it fills the properties, then records
 * baseline values so later edits can be detected.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using Dravavik.Common.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

[JsonObject(MemberSerialization.OptIn)]
public class NeverPeriodConfigVm : PeriodConfigVm
{
    public NeverPeriodConfigVm(int id, SchedulePeriod period) : base(id, period)
    {
    }

    public override SchedulePeriod GetModel()
    {
        var model = base.GetModel();
        // Seconds are always written as 0, and the year comes after the "?" field.
        model.ScheduleCron = $"0 {From.Minute} {From.Hour} {From.Day} {From.Month} ? {From.Year}";
        return model;
    }

    public override void InitPeriodDialog()
    {
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 150, 0, 0),
            Width = 747,
            Height = 550,
            Content = DateRangeQueryVm,
            ShowHeader = false
        };
    }

    public override void LoadModel(SchedulePeriod period)
    {
        _suppressChanges = true;
        var durationTimeSpan = period.Duration.ConvertToTimeSpanFromIsoTime();
        // The cast truncates total hours, and the remaining minutes are kept separately, so 90
        // minutes becomes 1 hour and 30 minutes.
        DurationInHour = (int)durationTimeSpan.TotalHours;
        DurationInMin = durationTimeSpan.Minutes;
        // This parsing relies on the exact layout that GetModel writes: before "?" come seconds,
        // minute, hour, day and month, and after it comes the year.
        var parts = period.ScheduleCron.Split("?");
        var date = parts[1].Trim().Split(" ");
        var time = parts[0].Trim().Split(" ");
        Name = period.Name;
        From = new DateTime(int.Parse(date[0]), int.Parse(time[4]), int.Parse(time[3]), int.Parse(time[2]),
            int.Parse(time[1]), int.Parse(time[0]));
        To = From.Add(durationTimeSpan);
        RegisterChanges();
        _suppressChanges = false;
    }

    private void RegisterChanges()
    {
        // From and To are copied at load time as baselines, while Name is compared against the
        // stored model instead.
        var from = From;
        var to = To;
        var duration = _schedulePeriod.Duration.ConvertToTimeSpanFromIsoTime();

        RegisterProp(nameof(Name), IsNameChanged);
        RegisterProp(nameof(From), IsFromChanged);
        RegisterProp(nameof(To), IsToChanged);

        return;

        bool IsNameChanged() => Name != _schedulePeriod.Name;
        bool IsFromChanged() => from != From;
        bool IsToChanged() => to != To;
    }
}

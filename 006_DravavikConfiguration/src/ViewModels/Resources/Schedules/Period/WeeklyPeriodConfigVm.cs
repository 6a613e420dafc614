/*
 * Configures a period that repeats on chosen weekdays at a time of day, kept within a single
 * calendar day. Seven selectable day items, Sunday first and preselected, drive SelectedDays and
 * its error state. The editor's range is narrowed to today from midnight to 23:59:59, and
 * AdjustTime pulls any end that crosses into another day back inside it. GetModel turns the start
 * time and chosen days into a cron string, LoadModel parses one back, and RegisterChanges
 * snapshots the loaded values so that later edits can be detected.
 */
namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dravavik.Common.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class WeeklyPeriodConfigVm : PeriodConfigVm
{

    #region Properties
    private List<SelectableVm<WeekDay>> _weekDays;
    public List<SelectableVm<WeekDay>> WeekDays
    {
        get => _weekDays;
        set => SetProperty(ref _weekDays, value);
    }

    private string _selectedDays;
    public string SelectedDays
    {
        get => _selectedDays;
        set => SetProperty(ref _selectedDays, value);
    }

    #endregion

    #region Constructor

    public WeeklyPeriodConfigVm(int id, SchedulePeriod period) : base(id, period)
    {
        // The cron day list follows this order, and Value is the day code written to and matched
        // from it.
        WeekDays = new List<SelectableVm<WeekDay>>(7)
                    {
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_sun_", Value = "SUN"}),
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_mon_", Value = "MON"}),
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_tue_", Value = "TUE"}),
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_wed_", Value = "WED"}),
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_thu_", Value = "THU"}),
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_fri_", Value = "FRI"}),
                        new SelectableVm<WeekDay>(new WeekDay(){DisplayKey = "_sat_", Value = "SAT"}),
                    };

        WeekDays.First().IsSelected = true;
        // Any property change on any day item rebuilds SelectedDays and raises an error when no
        // day is selected.
        WeekDays.ForEach(v => v.PropertyChanged += WeekDay_PropertyChanged);
        var now = DateTime.Now;
        // Replaces the five-year bounds set by the base constructor with today's date.
        SetRangeLimit(new DateTime(now.Year, now.Month, now.Day), new DateTime(now.Year, now.Month, now.Day, 23, 59, 59));

    }

    private void WeekDay_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        this.SelectedDays = this.GetSelectedDays();
        ValidateError();
    }

    /// <summary>
    /// Unlike the base, a value on a different day from the other end is not simply rejected but
    /// clamped into that day. Example: with From at 22:00, a new To at 01:00 the next day becomes
    /// 23:59:59 on From's day; a new From on another day than To becomes midnight of To's day.
    /// _suppressChanges keeps the setters' editor writes from re-entering here.
    /// </summary>
    protected override void AdjustTime(string propertyName)
    {
        if (propertyName == "From")
        {
            this._suppressChanges = true;
            if (this.DateRangeQueryVm.To.Day != this.DateRangeQueryVm.From.Day)
            {
                this.From = new DateTime(this.DateRangeQueryVm.To.Year, this.DateRangeQueryVm.To.Month, this.DateRangeQueryVm.To.Day);
            }
            else
            {
                if (this.DateRangeQueryVm.To > this.DateRangeQueryVm.From)
                {
                    this.From = this.DateRangeQueryVm.From;
                }
                else
                {
                    this.DateRangeQueryVm.SetFrom(this.From);
                }
            }
            this.CalculateDuration();
            this._suppressChanges = false;
        }

        if (propertyName == "To")
        {
            this._suppressChanges = true;
            if (this.DateRangeQueryVm.To.Day != this.DateRangeQueryVm.From.Day)
            {
                this.To = new DateTime(this.DateRangeQueryVm.From.Year, this.DateRangeQueryVm.From.Month, this.DateRangeQueryVm.From.Day, 23, 59, 59);
            }
            else
            {
                if (this.DateRangeQueryVm.To > this.DateRangeQueryVm.From)
                {
                    this.To = this.DateRangeQueryVm.To;
                }
                else
                {
                    this.DateRangeQueryVm.SetTo(this.To);
                }
            }
            this._skipToUpdate = true;
            this.CalculateDuration();
            this._skipToUpdate = false;
            this._suppressChanges = false;
        }
    }

    private void ValidateError()
    {
        SetError(string.IsNullOrWhiteSpace(SelectedDays), false);
    }
    #endregion

    #region GetModel Methods
    public override SchedulePeriod GetModel()
    {
        SchedulePeriod modelData = base.GetModel();
        // Seconds are always 0, and only hour and minute come from From. Example: From 09:30 with
        // Monday and Wednesday selected gives "0 30 9 ? * MON,WED *".
        modelData.ScheduleCron = $"0 {From.Minute} {From.Hour} ? * {GetSelectedDays()} *";
        return modelData;
    }

    private string GetSelectedDays()
    {
        // Codes are joined in list order, Sunday to Saturday; the result is empty when nothing is
        // selected.
        return string.Join(",", WeekDays.Where(v => v.IsSelected).Select(s => s.Item.Value));
    }

    public DaysOfWeek SelectedDayOfWeek
    {
        get;
        set => SetProperty(ref field, value);
    }

    #endregion

    public override void LoadModel(SchedulePeriod period)
    {
        this._suppressChanges = true;
        Name = period.Name;


        // Only the Hours component is used, so whole days in the stored duration do not reach
        // DurationInHour, while To below adds the full span.
        var duration = period.Duration.ConvertToTimeSpanFromIsoTime();
        DurationInHour = duration.Hours;
        DurationInMin = duration.Minutes;

        // Expects the form GetModel writes. The text before "?" gives seconds, minutes and hours;
        // after it, the asterisks are stripped to leave the day list, so "0 30 9 ? * MON,WED *"
        // gives "MON,WED".
        var parts = period.ScheduleCron.Trim().Split("?");
        var timeParts = parts[0].Trim().Split(" ");
        var days = parts[1].Replace("*", "").Trim();

        if (!string.IsNullOrWhiteSpace(days))
        {
            var parsedDays = days.Split(",");
            // With a day list present, the default Sunday is cleared and the matching days are
            // selected, ignoring case; with none, Sunday stays selected.
            WeekDays.First().IsSelected = false;
            WeekDays.Where(d => parsedDays.Any(a => a.EqualsIgnoreCase(d.Item.Value))).ToList().ForEach(e =>
            {
                e.IsSelected = true;
            });
        }

        // The start is placed on today's date, matching the today-only range set in the
        // constructor.
        From = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(timeParts[2]), int.Parse(timeParts[1]), int.Parse(timeParts[0]));
        To = From.Add(duration);

        // The snapshot is taken after From, To and the days are loaded, so the comparisons start
        // from the loaded state.
        RegisterChanges();
        this._suppressChanges = false;
    }

    /// <summary>
    /// Each predicate reports a change against values captured now. From and To compare down to the
    /// minute, so a difference in seconds alone counts as unchanged. SelectedDays compares to the
    /// current day list, and Name compares to the period given to the constructor.
    /// </summary>
    private void RegisterChanges()
    {
        var from = this.From;
        var to = this.To;
        var toDuration = _schedulePeriod.Duration.ConvertToTimeSpanFromIsoTime();

        RegisterProp(nameof(Name), () => Name != _schedulePeriod.Name);
        RegisterProp(nameof(From), () =>
        {
            if (from.Day == From.Day && from.Month == From.Month
            && from.Year == From.Year && from.Hour == From.Hour
            && from.Minute == From.Minute)
                return false;
            return true;
        });
        
        RegisterProp(nameof(To), () =>
        {
            if (to.Day == To.Day && to.Month == To.Month
            && to.Year == To.Year && to.Hour == To.Hour
            && to.Minute == To.Minute)
                return false;
            return true;
        });
        var selectdays = this.GetSelectedDays();
        RegisterProp(nameof(SelectedDays), () => SelectedDays != selectdays);
    }

}

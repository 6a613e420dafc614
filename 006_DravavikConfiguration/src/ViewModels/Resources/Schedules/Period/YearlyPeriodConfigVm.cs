/*
 * A view model that edits a yearly schedule period and converts it to and from a cron-style
 * string. The constructor sets up weekday choices, default selections and a range covering today.
 * LoadModel parses the stored cron with change tracking suppressed, then RegisterChanges snapshots
 * the loaded values so each RegisterProp predicate can report a difference from them. GetModel
 * writes the cron in one of two modes chosen by IsMonthSelected: a day of the month, or an nth
 * weekday of the month. AdjustTime keeps From and To on the same calendar day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

/// <summary>
/// With OptIn, Newtonsoft serializes only members marked for JSON, and none of the members declared
/// here carry such a mark.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class YearlyPeriodConfigVm : PeriodConfigVm
{
    #region Fields

    private List<WeekDay> _weekDays;
    private WeekDaySpecification _selectedWeekDaySpecification;
    private WeekDay _selectedDayOfWeek;
    private MonthsOfYear _selectedMonthOfYear;
    /// <summary>
    /// Day starts at 1 and the limit at 31, but the constructor replaces the limit with the length
    /// of the first listed month.
    /// </summary>
    private int _day = 1;
    private int _maxDayLimit = 31;
    private bool _isMonthSelected = true;

    #endregion

    #region Constructor

    public YearlyPeriodConfigVm(int id, SchedulePeriod period) : base(id, period)
    {
        // Each Value is the weekday token used in the cron. GetModel writes it after the month,
        // and LoadModel matches it back ignoring case.
        WeekDays = [
            new WeekDay { DisplayKey = "_monday_", Value = "MON" },
            new WeekDay { DisplayKey = "_tuesday_", Value = "TUE" },
            new WeekDay { DisplayKey = "_wednesday_", Value = "WED" },
            new WeekDay { DisplayKey = "_thursday_", Value = "THU" },
            new WeekDay { DisplayKey = "_friday_", Value = "FRI" },
            new WeekDay { DisplayKey = "_saturday_", Value = "SAT" },
            new WeekDay { DisplayKey = "_sunday_", Value = "SUN" },
        ];

        // Default values for display
        _selectedDayOfWeek = WeekDays.Last();
        // The defaults are the first enum values. The cast passed to DaysInMonth must be 1 to 12,
        // or DaysInMonth throws.
        _selectedWeekDaySpecification = WeekDaySpecificationList.First();
        _selectedMonthOfYear = MonthsOfYearList.First();
        // The length is taken for the current year, so February gives 28 or 29 depending on
        // today's year.
        _maxDayLimit = DateTime.DaysInMonth(DateTime.Now.Year, (int)_selectedMonthOfYear);

        DateTime now = DateTime.Now;
        // The initial range runs from today's midnight to 23:59:59.
        SetRangeLimit(new DateTime(now.Year, now.Month, now.Day), new DateTime(now.Year, now.Month, now.Day, 23, 59, 59));
    }

    #endregion

    #region Properties

    public List<WeekDay> WeekDays
    {
        get => _weekDays;
        set => SetProperty(ref _weekDays, value);
    }

    public int Day
    {
        get => _day;
        set
        {
            // Both 0 and any value above the limit become MaxDayLimit. With a limit of 30, both 31
            // and 0 give 30. Negative values are kept as given.
            if (value > MaxDayLimit || value == 0)
            {
                value = MaxDayLimit;
            }
            SetProperty(ref _day, value);
        }
    }

    public int MaxDayLimit
    {
        get => _maxDayLimit;
        set => SetProperty(ref _maxDayLimit, value);
    }

    public bool IsMonthSelected
    {
        get => _isMonthSelected;
        set => SetProperty(ref _isMonthSelected, value);
    }

    public IEnumerable<WeekDaySpecification> WeekDaySpecificationList =>
        Enum.GetValues(typeof(WeekDaySpecification)).Cast<WeekDaySpecification>();

    public WeekDaySpecification SelectedWeekDaySpecification
    {
        get => _selectedWeekDaySpecification;
        set => SetProperty(ref _selectedWeekDaySpecification, value);
    }

    public WeekDay SelectedDayOfWeek
    {
        get => _selectedDayOfWeek;
        set => SetProperty(ref _selectedDayOfWeek, value);
    }

    public IEnumerable<MonthsOfYear> MonthsOfYearList =>
        Enum.GetValues(typeof(MonthsOfYear)).Cast<MonthsOfYear>();

    public MonthsOfYear SelectedMonthOfYear
    {
        get => _selectedMonthOfYear;
        set
        {
            SetProperty(ref _selectedMonthOfYear, value);
            // The limit is recomputed on every month change and Day is pulled down to it. For
            // example, Day 31 followed by a switch to a 30-day month gives Day 30.
            MaxDayLimit = DateTime.DaysInMonth(DateTime.Now.Year, (int)_selectedMonthOfYear);
            if (Day > MaxDayLimit)
            {
                Day = MaxDayLimit;
            }
        }
    }

    #endregion

    #region Methods

    protected override void AdjustTime(string propertyName)
    {
        if (propertyName == nameof(From))
        {
            _suppressChanges = true;
            // Only the Day components are compared, so the same day number in different months
            // counts as the same day. If the days differ, From snaps to midnight of To's date. If
            // To is later, the query's From is taken. Otherwise From is pushed into the query.
            if (DateRangeQueryVm.To.Day != DateRangeQueryVm.From.Day)
            {
                From = new DateTime(DateRangeQueryVm.To.Year, DateRangeQueryVm.To.Month, DateRangeQueryVm.To.Day);
            }
            else if (DateRangeQueryVm.To > DateRangeQueryVm.From)
            {
                From = DateRangeQueryVm.From;
            }
            else
            {
                DateRangeQueryVm.SetFrom(From);
            }

            CalculateDuration();
            _suppressChanges = false;
        }

        if (propertyName == nameof(To))
        {
            _suppressChanges = true;
            if (DateRangeQueryVm.To.Day != DateRangeQueryVm.From.Day)
            {
                // To snaps to 23:59:59 on From's date when the days differ.
                To = new DateTime(DateRangeQueryVm.From.Year, DateRangeQueryVm.From.Month, DateRangeQueryVm.From.Day, 23, 59, 59);
            }
            else if (DateRangeQueryVm.To > DateRangeQueryVm.From)
            {
                To = DateRangeQueryVm.To;
            }
            else
            {
                DateRangeQueryVm.SetTo(To);
            }

            // This flag is raised only around this CalculateDuration call and is cleared right
            // after it.
            _skipToUpdate = true;
            CalculateDuration();
            _skipToUpdate = false;
            _suppressChanges = false;
        }
    }

    public override SchedulePeriod GetModel()
    {
        SchedulePeriod period = base.GetModel();
        // Month mode always writes 0 seconds: From 02:15, Day 22 and month 4 give "0 15 2 22 4 ?
        // *". Weekday mode keeps the seconds: "15 14 2 ? 2 THU#3 *".
        period.ScheduleCron = IsMonthSelected ?
            $"0 {From.Minute} {From.Hour} {Day} {(int)SelectedMonthOfYear} ? *" :
            $"{From.Second} {From.Minute} {From.Hour} ? {(int)SelectedMonthOfYear} {SelectedDayOfWeek.Value}#{(int)SelectedWeekDaySpecification} *";

        return period;
    }

    public override void LoadModel(SchedulePeriod period)
    {
        _suppressChanges = true;

        Name = period.Name;

        // Duration
        TimeSpan duration = period.Duration.ConvertToTimeSpanFromIsoTime();
        // Only the Hours and Minutes parts are kept, so a duration of 1 day 2 hours shows as 2
        // hours. To still adds the full duration.
        DurationInHour = duration.Hours;
        DurationInMin = duration.Minutes;

        // Schedule cron is split into two parts separated by the ? character. First part holds seconds, minutes and hours, and day of month and month
        // when a day of month is used. Second part is * when a day of month is used, otherwise it holds month of year, day of week with week day specification and year.
        // Example => 0 15 2 22 4 ? *    => second, minute, hours, day of month, month, year{!allow only asterisk}.
        // Example => 15 14 2 ? 2 THU#3 * => second, minute, hours, day of week, month, week spec, year{!allow only asterisk}.
        string[] scheduleCronParts = period.ScheduleCron.Split('?', StringSplitOptions.TrimEntries);

        // split first part to time
        string[] timeParts = scheduleCronParts[0].Split(" ", StringSplitOptions.RemoveEmptyEntries);

        // Check is month is selected
        IsMonthSelected = scheduleCronParts[1] == "*";

        // The month is set before Day so that Day is clamped against that month's limit: "0 15 2
        // 31 4 ? *" gives month 4 with Day 30. In weekday mode, "2 THU#3 *" splits into month 2,
        // THU and specification 3. An unknown weekday token leaves SelectedDayOfWeek null.
        if (IsMonthSelected)
        {
            // Fifth is month of year
            SelectedMonthOfYear = (MonthsOfYear)int.Parse(timeParts[4]);

            // Day
            Day = int.Parse(timeParts[3]);
        }
        else
        {
            // Second part of cron string holds month of year and day of week. we need to load these here
            string[] monthParts = scheduleCronParts[1].Split(" ", StringSplitOptions.TrimEntries);

            // split day of week part to day of week and week day specification
            string[] weekParts = monthParts[1].Split("#", StringSplitOptions.TrimEntries);

            // First is month of year
            SelectedMonthOfYear = (MonthsOfYear)int.Parse(monthParts[0]);

            // First is day of week
            SelectedDayOfWeek = WeekDays.FirstOrDefault(a => a.Value.EqualsIgnoreCase(weekParts[0]));

            // Second part is week number for example  THU#3 then third is specification
            SelectedWeekDaySpecification = (WeekDaySpecification)int.Parse(weekParts[1]);
        }

        // From is today's date carrying the parsed time, read in reverse order: "15 14 2" gives
        // 02:14:15.
        From = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(timeParts[2]), int.Parse(timeParts[1]), int.Parse(timeParts[0]));
        // To can fall on the next day when From plus the duration passes midnight.
        To = From.Add(duration);

        // The snapshot is taken after every property is loaded, so the loaded state becomes the
        // baseline that counts as unchanged.
        RegisterChanges();
        _suppressChanges = false;
    }

    /// <summary>
    /// The current values are copied into locals that the predicates capture, and each predicate
    /// compares a live property against its copy. Name instead compares against
    /// _schedulePeriod.Name. Day counts only in month mode, while the weekday specification and
    /// weekday count only in weekday mode. From and To compare down to the minute, so a change in
    /// seconds alone is not reported.
    /// </summary>
    private void RegisterChanges()
    {
        var from = From;
        var to = To;
        var isMonthSelected = IsMonthSelected;
        var day = Day;
        var selectedWeekDaySpecification = SelectedWeekDaySpecification;
        var selectedDayOfWeek = SelectedDayOfWeek?.Value;
        var selectedMonthOfYear = SelectedMonthOfYear;

        RegisterProp(nameof(Name), () => Name != _schedulePeriod.Name);
        RegisterProp(nameof(SelectedMonthOfYear), () => SelectedMonthOfYear != selectedMonthOfYear);
        RegisterProp(nameof(IsMonthSelected), () => IsMonthSelected != isMonthSelected);
        RegisterProp(nameof(Day), () => IsMonthSelected && Day != day);
        RegisterProp(nameof(From), () => from.Day != From.Day || from.Month != From.Month || from.Year != From.Year || from.Hour != From.Hour || from.Minute != From.Minute);
        RegisterProp(nameof(To), () => to.Day != To.Day || to.Month != To.Month || to.Year != To.Year || to.Hour != To.Hour || to.Minute != To.Minute);
        RegisterProp(nameof(SelectedWeekDaySpecification), () => !IsMonthSelected && SelectedWeekDaySpecification != selectedWeekDaySpecification);
        RegisterProp(nameof(SelectedDayOfWeek), () => !IsMonthSelected && SelectedDayOfWeek.Value != selectedDayOfWeek);
    }

    #endregion
}

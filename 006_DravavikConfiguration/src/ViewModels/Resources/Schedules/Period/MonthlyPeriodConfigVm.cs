/*
 * Edits one monthly recurring period as a seven-field cron string, set either to a fixed day of
 * the month or to the nth occurrence of a weekday, at the time held in From. LoadModel parses that
 * string and the ISO duration into the Day or weekday fields, From and To. RegisterChanges then
 * snapshots the loaded values so that later edits are compared against them. GetModel writes the
 * cron string back onto the base model. AdjustTime keeps From and To on one day while the shared
 * date range is edited.
 */
using Newtonsoft.Json;
using Dravavik.Common.Helpers;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.Schedules.Period;

/// <summary>
/// Opt-in serialization writes only members marked for JSON, and none of this class's own members
/// are marked.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class MonthlyPeriodConfigVm : PeriodConfigVm
{
    private List<WeekDay> _weekDays;

    public List<WeekDay> WeekDays
    {
        get => _weekDays;
        set => SetProperty(ref _weekDays, value);
    }

    private WeekDaySpecification _selectedWeekDaySpecification;

    private WeekDay _selectedDayOfWeek;
    private int _day = 1;
    private int _maxDayLimit = 31;
    private bool _isDaySelected = true;


    public MonthlyPeriodConfigVm(int id, SchedulePeriod period) : base(id, period)
    {
        // The Value strings are the weekday abbreviations that are written into the cron string
        // and matched when it is parsed.
        WeekDays = new List<WeekDay>
        {
            new() { DisplayKey = "_monday_", Value = "MON" },
            new() { DisplayKey = "_tuesday_", Value = "TUE" },
            new() { DisplayKey = "_wednesday_", Value = "WED" },
            new() { DisplayKey = "_thursday_", Value = "THU" },
            new() { DisplayKey = "_friday_", Value = "FRI" },
            new() { DisplayKey = "_saturday_", Value = "SAT" },
            new() { DisplayKey = "_sunday_", Value = "SUN" }
        };

        // Setting the fields directly means the defaults, Sunday and the first specification,
        // bypass SetProperty.
        _selectedDayOfWeek = WeekDays.Last();
        _selectedWeekDaySpecification = WeekDaySpecificationList.First();

        var now = DateTime.Now;
        // The selectable range is pinned to today, from 00:00:00 to 23:59:59.
        SetRangeLimit(new DateTime(now.Year, now.Month, now.Day), new DateTime(now.Year, now.Month, now.Day, 23, 59, 59));
    }

    protected override void AdjustTime(string propertyName)
    {
        // Only day-of-month numbers are compared. A From on another day is pulled to midnight of
        // To's date. A From earlier than To is accepted. Otherwise the previous From is written
        // back into the range.
        if (propertyName == "From")
        {
            _suppressChanges = true;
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
        // This mirrors the From case. A To on another day becomes 23:59:59 on From's date, a To
        // after From is accepted, and otherwise the previous To is written back.
        if (propertyName == "To")
        {
            _suppressChanges = true;
            if (DateRangeQueryVm.To.Day != DateRangeQueryVm.From.Day)
            {
                To = new DateTime(DateRangeQueryVm.From.Year, DateRangeQueryVm.From.Month, DateRangeQueryVm.From.Day,
                    23, 59, 59);
            }
            else if (DateRangeQueryVm.To > DateRangeQueryVm.From)
            {
                To = DateRangeQueryVm.To;
            }
            else
            {
                DateRangeQueryVm.SetTo(To);
            }
            _skipToUpdate = true;
            CalculateDuration();
            _skipToUpdate = false;
            _suppressChanges = false;
        }
    }

    public override SchedulePeriod GetModel()
    {
        var baseModel = base.GetModel();
        // In day mode, Day 15 at 08:30 gives "0 30 8 15 1/1 ? *". In weekday mode, ? fills the
        // day-of-month field and DAY#n fills the day-of-week field, where n is the enum's integer
        // value.
        baseModel.ScheduleCron= !IsDaySelected
            ? $"0 {From.Minute} {From.Hour} ? 1/1 {SelectedDayOfWeek.Value}#{(int)SelectedWeekDaySpecification} *"
            : $"0 {From.Minute} {From.Hour} {Day} 1/1 ? *";
        return baseModel;
    }

    public override void LoadModel(SchedulePeriod period)
    {
        _suppressChanges = true;
        Name = period.Name;

        var isoTime = period.Duration.ConvertToTimeSpanFromIsoTime();

        // Only the Hours and Minutes parts are kept here, but To below adds the whole span.
        DurationInHour = isoTime.Hours;
        DurationInMin = isoTime.Minutes;
        
        // Splitting on ? turns "0 30 8 15 1/1 ? *" into ["0 30 8 15 1/1", "*"], so a lone * marks
        // day mode. In weekday mode, "0 30 8 ? 1/1 MON#2 *" gives ["0 30 8", "1/1 MON#2 *"].
        var schedules = period.ScheduleCron.Trim().Split("?", StringSplitOptions.TrimEntries);

        IsDaySelected = schedules[1] == "*";

        var time = schedules[0].Split(" ", StringSplitOptions.TrimEntries);


        if (IsDaySelected)
        {
            Day = int.Parse(time[3]);
        }
        else
        {
            // The second token, for example MON#2, splits into an abbreviation and an occurrence
            // number. An unmatched abbreviation leaves SelectedDayOfWeek null.
            var weekDays = schedules[1].Trim().Split(" ")[1].Trim().Split("#");
            SelectedDayOfWeek = WeekDays.FirstOrDefault(w => w.Value.EqualsIgnoreCase(weekDays[0]));
            SelectedWeekDaySpecification = (WeekDaySpecification)int.Parse(weekDays[1]);
           
        }
        // The cron's second, minute and hour go onto today's date, so "0 30 8" gives today at
        // 08:30:00.
        From = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,int.Parse(time[2]),int.Parse(time[1]),int.Parse(time[0]));
        To = From.Add(isoTime);
        
        // The snapshot is taken after every field is loaded, so the loaded state counts as
        // unchanged.
        RegisterChanges();
        _suppressChanges = false;
    }

    public IEnumerable<WeekDaySpecification> WeekDaySpecificationList =>
        Enum.GetValues(typeof(WeekDaySpecification)).Cast<WeekDaySpecification>();

    public WeekDaySpecification SelectedWeekDaySpecification
    {
        get => _selectedWeekDaySpecification;
        set => SetProperty(ref _selectedWeekDaySpecification, value);
    }

    public int Day
    {
        get => _day;
        set
        {
            // Only the upper bound is enforced, so 35 is stored as 31 while MaxDayLimit is 31.
            if (value > MaxDayLimit)
                value = MaxDayLimit;

            SetProperty(ref _day, value);
        }
    }

    public int MaxDayLimit
    {
        get => _maxDayLimit;
        set => SetProperty(ref _maxDayLimit, value);
    }
    
    public bool IsDaySelected
    {
        get => _isDaySelected;
        set => SetProperty(ref _isDaySelected, value);
    }

    public WeekDay SelectedDayOfWeek
    {
        get => _selectedDayOfWeek;
        set => SetProperty(ref _selectedDayOfWeek, value);
    }
    
    /// <summary>
    /// Copies the current values into locals that the predicates capture, and each predicate
    /// reports a change when the live value differs. Name is compared with _schedulePeriod.Name
    /// instead.
    /// </summary>
    private void RegisterChanges()
    {
        var from = From;
        var to = To;
        var isDaySelected = IsDaySelected;
        var day = Day;
        var selectedWeekDaySpecification = SelectedWeekDaySpecification;
        var selectedDayOfWeek = SelectedDayOfWeek?.Value;
        
        RegisterProp("Name",
            () => Name != _schedulePeriod.Name);
        RegisterProp("IsDaySelected",
            () => !(IsDaySelected == isDaySelected));
        // Day counts only in day mode, and the weekday fields only in weekday mode, so edits to
        // the inactive mode are ignored.
        RegisterProp("Day",
            () => IsDaySelected && !(Day == day));
        
        RegisterProp("From",
            () =>
            {
                
                // A change to the year, month, day, hour or minute counts, but seconds are not
                // compared.
                if (from.Day == From.Day)
                {
                    if (from.Month == From.Month)
                    {
                        if (from.Year == From.Year)
                        {
                            if (from.Hour == From.Hour)
                            {
                                return !(from.Minute == From.Minute);
                            }
                        }
                    }
                }
                return true;
            });
        
        RegisterProp("To",
            () =>
            {
                
                if (to.Day == To.Day)
                {
                    if (to.Month == To.Month)
                    {
                        if (to.Year == To.Year)
                        {
                            if (to.Hour == To.Hour)
                            {
                                return !(to.Minute == To.Minute);
                            }
                        }
                    }
                }
                return true;
            });
        RegisterProp("SelectedWeekDaySpecification",
            () => !IsDaySelected && !(SelectedWeekDaySpecification == selectedWeekDaySpecification));
        RegisterProp("SelectedDayOfWeek",
            () => !IsDaySelected && SelectedDayOfWeek.Value != selectedDayOfWeek);
    }
}

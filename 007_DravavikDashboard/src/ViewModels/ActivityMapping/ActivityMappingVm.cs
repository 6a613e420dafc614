/*
 * Drives a month calendar of activities. It fetches activities for a six-week grid, wraps each one
 * in an ActivityItemVm inside a CalendarDay, and shows or hides items using per-type filter flags
 * and the selected date. Setting SelectedDate or DisplayedDate (the latter through the next and
 * previous month commands) refetches through UpdateCalendarDays, while changing a filter only
 * recomputes visibility over the existing Datelist. OnLoad resets state and runs the first fetch,
 * and the subscription made in the constructor refreshes the audit-log permission until Dispose
 * ends it.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Dashboard.ViewModels.ActivityMapping
{
    public class ActivityMappingVm : ContentVm
    {
        private List<CalendarDay> _datelist;
        private List<string> _daysOfWeek;
        private List<string> _weekHeader;
        private readonly IActivityMappingService _activityMappingService;
        private IDisposable _disposable;
        /// <summary>
        /// Incremented by each UpdateCalendarDays call; a response is applied only if no later call
        /// has started before it arrives.
        /// </summary>
        private int _calendarRequestVersion;
        /// <summary>
        /// False until SelectedDate is set after a load; while false, every activity whose type
        /// filter is on is shown regardless of its date.
        /// </summary>
        private bool _selectedDateInitialized = false;
        public List<CalendarDay> Datelist
        {
            get => _datelist;
            set => SetProperty(ref _datelist, value);
        }

        public List<string> DaysOfWeek
        {
            get => _daysOfWeek;
            set => _daysOfWeek = value;
        }

        private bool _allowNavigationToAuditLog;

        public List<string> WeekHeader
        {
            get => _weekHeader;
            set => _weekHeader = value;
        }

        private DateTime _selectedDate;

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
                // Setting the date, even to the same value, marks the selection as made and
                // triggers a fresh fetch.
                _selectedDateInitialized = true;
                UpdateCalendarDays();
            }
        }

        private DateTime _displayedDate;

        public DateTime DisplayedDate
        {
            get => _displayedDate;
            set
            {
                SetProperty(ref _displayedDate, value);
                UpdateCalendarDays();
            }
        }

        public ActivityMappingVm(IActivityMappingService activityMappingService)
        {
            Order = 7;
            DisplayName = "Activity Mapping";
            ContentType = ContentType.Activity;
            _activityMappingService = activityMappingService;
            IconKey = IconKeys.ActivityMappingIcon;
            // The subscription is kept so that Dispose can end it.
            _disposable = GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        private void ValidateAuthZ(bool v)
        {
            // The streamed value is ignored and the permission is read from _authZService; it
            // applies only to items built by later refreshes.
            _allowNavigationToAuditLog = _authZService.AllowAuditLogs;
        }

        protected override void OnLoad()
        {
            // Reset on each load so the first view shows every day's activities instead of only
            // the selected day's.
            _selectedDateInitialized = false;
            Initialize();
        }

        public override void Dispose()
        {
            _disposable?.Dispose();
            _disposable = null;
            base.Dispose();
        }

        private void Initialize()
        {
            // Backing fields are assigned directly so that no setter runs its visibility or fetch
            // update; the single UpdateCalendarDays call at the end fetches the grid.
            _alarms = true;
            _configuration = true;
            _dashboard = true;
            _monitoring = true;
            _search = true;
            // DayOfWeek names start with Sunday, giving "Sun", "Mon", ... here and "SU", "MO", ...
            // in the header.
            _daysOfWeek = Enum.GetNames(typeof(DayOfWeek)).Select((v) => ToCamelCase(v[..3])).ToList();
            _weekHeader = Enum.GetNames(typeof(DayOfWeek)).Select(v => v[..2].ToUpper()).ToList();
            _selectedDate = DateTime.Today;
            _displayedDate = DateTime.Today;
            UpdateCalendarDays();
        }

        private string ToCamelCase(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            return char.ToUpper(input[0]) + input[1..].ToLower();
        }

        private ICommand _nextMonthCommand;
        public ICommand NextMonthCommand
        {
            get { return _nextMonthCommand ?? (_nextMonthCommand = new DelegateCommand(ExecuteNextMonthCommand)); }
        }

        private void ExecuteNextMonthCommand()
        {
            DisplayedDate = DisplayedDate.AddMonths(1);
        }

        private ICommand _previousMonthCommand;
        public ICommand PreviousMonthCommand
        {
            get
            {
                return _previousMonthCommand ?? (_previousMonthCommand = new DelegateCommand(ExecutePreviousMonthCommand));
            }
        }

        private void ExecutePreviousMonthCommand()
        {
            DisplayedDate = DisplayedDate.AddMonths(-1);
        }

        private async void UpdateCalendarDays()
        {
            var requestVersion = ++_calendarRequestVersion;
            var newCalendarDays = new List<CalendarDay>();
            var displayedMonth = DisplayedDate.Month;
            var firstDay = new DateTime(DisplayedDate.Year, DisplayedDate.Month, 1);
            // DayOfWeek counts Sunday as 0, so a month starting on a Wednesday (3) begins the grid
            // three days earlier, on the Sunday before.
            var startDate = firstDay.AddDays(-(int)firstDay.DayOfWeek); // Start from the correct weekday
            // Requests every ActivityType name, comma-joined, over the 42 days from startDate that
            // the loop below fills.
            var requestData = new ActivityMappingRequestData
            {
                AuditlogEntryType = string.Join(',', Enum.GetNames(typeof(ActivityType))),
                FromDate = startDate.ToString("yyyy-MM-dd HH:mm:ss"),
                ToDate = startDate.AddDays(42).ToString("yyyy-MM-dd HH:mm:ss")
            };
            ActivityModel response = await _activityMappingService.GetActivitiesAsync(requestData);
            // A newer request has started meanwhile; its result is the one to show.
            if (requestVersion != _calendarRequestVersion)
                return;

            for (int i = 0; i < 42; i++)
            {
                var date = startDate.AddDays(i);
                var currentDate = date.ToString("yyyy-MM-dd");
                // Cells outside the displayed month stay empty even though their dates were
                // fetched; a null response, null Data or a missing day key also gives an empty
                // list.
                List<string> dayActivities = date.Month == displayedMonth && response?.Data?.ContainsKey(currentDate) == true ? response.Data[currentDate] : [];
                newCalendarDays.Add(new CalendarDay
                {
                    Date = date,
                    Activities = dayActivities.Select(activity => new ActivityItemVm(_allowNavigationToAuditLog)
                    {
                        Name = activity,
                        Date = date,
                        ActivityType = DetermineActivityType(activity)
                    }).ToList()
                });
            }

            Datelist = newCalendarDays;
            // Visibility is applied after Datelist is replaced so that the new items follow the
            // current filters and selection.
            UpdateActivityVisibility();
        }

        private void UpdateActivityVisibility()
        {
            // An item is visible only when its type's flag is on and either its Date equals
            // SelectedDate or no date has been selected since the last load; types without a case
            // are hidden.
            Datelist.ToList().ForEach(v => v.Activities.ForEach(a => a.IsVisible = a.ActivityType switch
            {
                ActivityType.Monitoring => Monitoring && (SelectedDate == a.Date || !_selectedDateInitialized),
                ActivityType.Search => Search && (SelectedDate == a.Date || !_selectedDateInitialized),
                ActivityType.Configuration => Configuration && (SelectedDate == a.Date || !_selectedDateInitialized),
                ActivityType.Dashboard => Dashboard && (SelectedDate == a.Date || !_selectedDateInitialized),
                ActivityType.Alarm => Alarms && (SelectedDate == a.Date || !_selectedDateInitialized),
                _ => false
            }));
        }

        /// <summary>
        /// Maps the activity text by exact, case-sensitive match; any other text falls back to
        /// Monitoring, so it is shown or hidden by the Monitoring flag.
        /// </summary>
        public ActivityType DetermineActivityType(string activity)
        {
            var activityTypes = new Dictionary<string, ActivityType>
            {
                { "Monitoring", ActivityType.Monitoring },
                { "Search", ActivityType.Search },
                { "Configuration", ActivityType.Configuration },
                { "Dashboard", ActivityType.Dashboard },
                { "Alarm", ActivityType.Alarm }
            };

            return activityTypes.TryGetValue(activity, out var activityType) ? activityType : ActivityType.Monitoring;
        }

        private bool _monitoring;
        public bool Monitoring
        {
            get => _monitoring;
            set
            {
                // SetProperty returns false when the value is unchanged, so visibility is
                // recomputed only on a real change; the other four filters follow the same
                // pattern.
                if(SetProperty(ref _monitoring, value))
                    UpdateActivityVisibility();
            }
        }
        private bool _search;
        public bool Search
        {
            get => _search;
            set
            {
                if(SetProperty(ref _search, value))
                    UpdateActivityVisibility();
            }
        }
        private bool _configuration;
        public bool Configuration
        {
            get => _configuration;
            set
            {
                if(SetProperty(ref _configuration, value))
                    UpdateActivityVisibility();
            }
        }
        private bool _dashboard;
        public bool Dashboard
        {
            get => _dashboard;
            set
            {
                if(SetProperty(ref _dashboard, value))
                    UpdateActivityVisibility();
            }
        }
        private bool _alarms;
        public bool Alarms
        {
            get => _alarms;
            set
            {
                if(SetProperty(ref _alarms, value))
                    UpdateActivityVisibility();
            }
        }
    }
}

/*
 * Backs the editor for one saved event or alarm search query. It turns an EventAlarmModel into
 * bindable state: name, public or private category, AND/OR operator, time range, and either an
 * alarm selection or a list of event criteria. It then turns that state back into a model or a
 * search request. The constructor applies the basic fields. LoadResources then waits until the
 * resource, event, alarm and audit-user streams have all emitted, builds the alarm list and
 * criteria once, and takes a Clone snapshot that CompareClone and Restore use to detect and undo
 * edits. The time range is either a preset day count or a custom From/To pair edited in a shared
 * DateRangeQueryVm dialog, and SelectedDays holds its display text. Save and search commands are
 * assigned from outside, and most setters ask them to re-evaluate CanExecute.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;
using Dravavik.Search.Services;

namespace Dravavik.Search.ViewModels;

public class EventAlarmQueryVm : LocaleVm
{
    /// <summary>
    /// The slash and colons are escaped so they stay literal whatever the current culture's
    /// separators are. GetState writes StartDate/EndDate in this format, and LoadModelState parses
    /// them back with the invariant culture.
    /// </summary>
    private const string DATE_FORMAT = @"MM\/dd\/yyyy HH\:mm\:ss";

    /// <summary>
    /// Page size used only by GetEventSearchRequest; alarm requests ask for 50 rows.
    /// </summary>
    private const int DefaultNoOfRowToFetch = 10;
    private const int DefaultRowNoToFetch = 1;

    /// <summary>
    /// A QueryType of 1 marks a public query: LoadBasicState compares against it, and
    /// ExecuteSetCategoryCommand compares its string form "1".
    /// </summary>
    private const int PublicTypeKey = 1;

    /// <summary>
    /// Joins the custom From and To texts into SelectedDays. The " , " separator is what the
    /// culture-change handler looks for.
    /// </summary>
    private const string SelectedTextFormat = "{0} , {1}";

    /// <summary>
    /// Day counts for the preset ranges. CustomRange is deliberately absent, so GetFromDateRange
    /// falls back to a three-hour window for it.
    /// </summary>
    private readonly Dictionary<EnumDateRangeKey, int> _dateRangeDict = new()
    {
        { EnumDateRangeKey.Last1Day, 1 },
        { EnumDateRangeKey.Last7Days, 7 },
        { EnumDateRangeKey.Last14Days, 14 },
        { EnumDateRangeKey.Last30Days, 30 }
    };

    /// <summary>
    /// Content of the range dialog. From and To push every change into it, and it is reset from
    /// them on cancel.
    /// </summary>
    private readonly DateRangeQueryVm _dateRangeQueryVm = new()
    {
        HideSelectedDateTime = false
    };

    private readonly IDialogService _dialogService;

    private readonly DialogVm _dialogVm;

    private readonly DialogVm _errorDialogVm;

    private readonly EventAlarmModelService _eventAlarmModelService;

    private readonly IEventAlarmService _eventAlarmService;

    private readonly IResourceService _resourceService;

    private readonly ISearchProvider _searchProvider;
    private DelegateCommand _addCriteriaCommand;

    private List<SelectableVm<AlarmModel>> _alarmCollection;

    private bool _allowAlarmManagement;

    private List<AuditUser> _auditUserList;

    private DelegateCommand _cancelCommand;

    private string _category;

    private DelegateCommand _clearCommand;

    private SearchForCriteriaVm _defaultCriteria;

    private DelegateCommand _dialogErrorConfirmationCommand;

    /// <summary>
    /// Synthetic first row of AlarmCollection acting as "select all". It is excluded from the IDs
    /// sent in GetState and always kept by the filter.
    /// </summary>
    private SelectableVm<AlarmModel> _dummyAlarm;

    private EventAlarmModel _eventAlarmModel;

    /// <summary>
    /// Last range key picked through SelectRangeCommand; GetState reads SelectedTimeRangeItem
    /// rather than this.
    /// </summary>
    private EnumDateRangeKey _eumDateRangeKey = EnumDateRangeKey.CustomRange;

    private string _filterText;
    private DateTime _from;
    /// <summary>
    /// Guards Alarm_PropertyChanged against re-entry while it, or LoadModelState, sets IsSelected
    /// on many rows at once.
    /// </summary>
    private bool _ignorePropChange;
    private bool _includeOpenAlarm;

    private bool _isAnd;

    private bool _isDateRangeSelected;

    private bool _isEvent = true;

    private bool _isPublic;

    private bool _isResourceSelected;

    private bool _isSelected;

    /// <summary>
    /// Set after the first combined stream emission, so alarms, criteria and the snapshot are built
    /// only once.
    /// </summary>
    private bool _isStateLoaded;
    private DelegateCommand _okCommand;

    private string _queryName;

    private DelegateCommand<SearchForCriteriaVm> _removeCriteriaCommand;

    private ICollectionView _resourceCollectionView;

    private IDisposable _resourceSubscription;

    private string _selectedDays;

    private string _selectedText;

    private TimeFrameRangeItem _selectedTimeRangeItem;

    private DelegateCommand<TimeFrameRangeItem> _selectRangeCommand;

    private DelegateCommand<string> _setCategoryCommand;

    private DelegateCommand _showRangeDialog;

    private ObservableCollection<SearchForCriteriaVm> _searchCriteriaCollection = [];

    private ObservableCollection<TimeFrameRangeItem> _timeFrameRangeList;

    private DateTime _to;

    public List<EventModel> EventModels { get; private set; } = [];

    /// <summary>
    /// The order matters here. The basic fields are applied first. The date range list must exist
    /// before LoadResources can run LoadModelState, which looks up items in TimeFrameRangeList.
    /// </summary>
    public EventAlarmQueryVm(EventAlarmModel eventAlarmModel, IDialogService dialogService, ILocaleService localeService,
        EventAlarmModelService eventAlarmModelService, ISearchProvider searchProvider, IEventAlarmService eventAlarmService,
        IResourceService resourceService)
    {
        _localeService = localeService;
        _eventAlarmModel = eventAlarmModel;
        _eventAlarmService = eventAlarmService;
        _resourceService = resourceService;
        _dialogService = dialogService;
        _searchProvider = searchProvider;
        _eventAlarmModelService = eventAlarmModelService;

        LoadBasicState();
        GetAuthZStream().Subscribe(ValidateAuthZ);
        SubscribeLocaleChange();

        InitializeDateRange();
        // Rebuilding the list on a locale notification replaces every item, so their display texts
        // are re-read in the new language.
        _ = _localeService.NotificationChannel.Subscribe(_ =>
          {
              InitializeDateRange();
          });

        // After a culture change, a custom range text is rebuilt with the new DateTimeFormat once
        // the short delay has passed. Any exception inside this async handler is swallowed, so it
        // never escapes the subscription.
        _ = _localeService.CultureInfoStream.Subscribe(async (_) =>
        {
            try
            {
                await Task.Delay(300);
                if (SelectedText.Contains(" , "))
                {
                    SelectedDays = string.Format(SelectedTextFormat, From.ToString(DateTimeFormat), To.ToString(DateTimeFormat));
                }
            }
            catch (Exception)
            {
            }
        });

        // Shown by GetState when an AND query has a single criterion with exactly one resource;
        // both buttons only close it.
        _errorDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("and_condition_error_message"),
                IsCancelVisible = false
            },
            ShowHeader = true,
            Header = "Error on Event Search",
            OkCommand = DialogErrorConfirmationCommand,
            CancelCommand = DialogErrorConfirmationCommand
        };

        // Range picker dialog. Reading DialogOkCommand here creates _okCommand, which the
        // PropertyChanged handler below calls without a null check.
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 747,
            Height = 639,
            Content = _dateRangeQueryVm,
            ShowHeader = true,
            Header = Common.UI.Constants.ResourceKeys.SetEventSearchRange,
            CancelCommand = CancelCommand,
            OkCommand = DialogOkCommand
        };

        // Default window before any saved dates are loaded: the last three hours up to now.
        From = DateTime.Now.AddHours(-3);
        To = DateTime.Now;
        SelectedDays = _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);

        // The picker allows dates from five years back up to 23:59:59 today, i.e. tomorrow's
        // midnight minus one second.
        _dateRangeQueryVm.ValidFrom = DateTime.Today.AddYears(-5);
        _dateRangeQueryVm.ValidTo = DateTime.Today.AddDays(1).AddSeconds(-1);
        LoadResources();

        // Re-evaluates the dialog's OK button whenever the picker's own From or To changes.
        _dateRangeQueryVm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(To) or nameof(From))
            {
                _okCommand.RaiseCanExecuteChanged();
            }
        };
    }

    public DelegateCommand AddCriteriaCommand => _addCriteriaCommand ??= new DelegateCommand(ExecuteAddCriteriaCommand);

    public List<SelectableVm<AlarmModel>> AlarmCollection
    {
        get => _alarmCollection;
        set => SetProperty(ref _alarmCollection, value);
    }

    public bool AllowAlarmManagement
    {
        get => _allowAlarmManagement;
        set => SetProperty(ref _allowAlarmManagement, value);
    }

    public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);

    /// <summary>
    /// Setters like this one notify SaveCommand because SaveCommand is assigned by the owner and
    /// may still be null.
    /// </summary>
    public string Category
    {
        get => _category;
        set
        {
            SetProperty(ref _category, value);
            SaveCommand?.RaiseCanExecuteChanged();
        }
    }

    public DelegateCommand ClearFilterTextCommand => _clearCommand ??= new DelegateCommand(() => { FilterText = string.Empty; });

    public EventAlarmQueryVm CloneAlarmQueryVm { get; set; }

    public SearchForCriteriaVm DefaultCriteria
    {
        get => _defaultCriteria;
        set => SetProperty(ref _defaultCriteria, value);
    }

    public DelegateCommand DialogErrorConfirmationCommand => _dialogErrorConfirmationCommand ??= new DelegateCommand(ExecuteDialogErrorConfirmationCommand);

    public DelegateCommand DialogOkCommand => _okCommand ??= new DelegateCommand(ExecuteOkCommand);

    public DelegateCommand<EventAlarmQueryVm> DoubleClickCommand { get; set; }

    /// <summary>
    /// Filters the alarm list by case-insensitive substring match on the trimmed text, always
    /// keeping the select-all row. Blank text shows the full list. A new default view is created
    /// over the filtered copy each time, so selection state lives on the shared row objects, not on
    /// the view.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);

            var filteredList = string.IsNullOrWhiteSpace(FilterText) ? AlarmCollection : AlarmCollection
                .Where(v => v == _dummyAlarm || v.Item.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();

            ResourceCollectionView = CollectionViewSource.GetDefaultView(filteredList);
        }
    }

    /// <summary>
    /// The picker is updated before the stored value changes, and its blackout range is recomputed
    /// afterwards; To follows the same sequence.
    /// </summary>
    public DateTime From
    {
        get => _from;
        set
        {
            _dateRangeQueryVm.SetFrom(value);
            SetProperty(ref _from, value);
            _dateRangeQueryVm.SetFromBlackoutRange();
        }
    }

    public string Id => _eventAlarmModel?.Id;

    public bool IncludeOpenAlarm
    {
        get => _includeOpenAlarm;
        set
        {
            SetProperty(ref _includeOpenAlarm, value);
            SaveCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool IsAnd
    {
        get => _isAnd;
        set
        {
            SetProperty(ref _isAnd, value);
            SaveCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool IsDateRangeSelected
    {
        get => _isDateRangeSelected;
        set => SetProperty(ref _isDateRangeSelected, value);
    }

    public bool IsEvent
    {
        get => _isEvent;
        set
        {
            SetProperty(ref _isEvent, value);
            SaveCommand?.RaiseCanExecuteChanged();
            SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool IsPublic
    {
        get => _isPublic;
        set
        {
            SetProperty(ref _isPublic, value);
            SaveCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool IsResourceSelected
    {
        get => _isResourceSelected;
        set => SetProperty(ref _isResourceSelected, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
            SaveCommand?.RaiseCanExecuteChanged();
            SearchCommand?.RaiseCanExecuteChanged();
            RemoveCommand?.RaiseCanExecuteChanged();
        }
    }

    public string QueryName
    {
        get => _queryName;
        set
        {
            SetProperty(ref _queryName, value);
            SaveCommand?.RaiseCanExecuteChanged();
            SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public DelegateCommand<EventAlarmQueryVm> RemoveCommand { get; set; }

    public DelegateCommand<SearchForCriteriaVm> RemoveCriteriaCommand =>
        _removeCriteriaCommand ??= new DelegateCommand<SearchForCriteriaVm>(ExecuteRemoveCriteriaCommand, CanExecuteRemoveCriteriaCommand);

    public ICollectionView ResourceCollectionView
    {
        get => _resourceCollectionView;
        set => SetProperty(ref _resourceCollectionView, value);
    }

    public DelegateCommand<EventAlarmQueryVm> SaveCommand { get; set; }

    public DelegateCommand<EventAlarmQueryVm> SearchCommand { get; set; }

    public ObservableCollection<SearchForCriteriaVm> SearchCriteriaCollection
    {
        get => _searchCriteriaCollection;
        set => SetProperty(ref _searchCriteriaCollection, value);
    }

    /// <summary>
    /// A null backing value reads as the localized "select days" prompt. The setter derives
    /// IsDateRangeSelected by comparing against that prompt, so writing the prompt text back clears
    /// the flag.
    /// </summary>
    public string SelectedDays
    {
        get => _selectedDays ?? _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);
        set
        {
            SetProperty(ref _selectedDays, value);
            SaveCommand?.RaiseCanExecuteChanged();
            SearchCommand?.RaiseCanExecuteChanged();
            IsDateRangeSelected = _selectedDays != null && _selectedDays != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);
        }
    }

    /// <summary>
    /// As with SelectedDays: null reads as the "select an alarm" prompt, and any other text sets
    /// IsResourceSelected.
    /// </summary>
    public string SelectedText
    {
        get => _selectedText ?? _localeService.GetLocaleString(Helpers.ResourceKeys.SelectAnAlarm);
        set
        {
            SetProperty(ref _selectedText, value);
            SaveCommand?.RaiseCanExecuteChanged();
            SearchCommand?.RaiseCanExecuteChanged();
            IsResourceSelected = _selectedText != null && _selectedText != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectAnAlarm);
        }
    }

    public TimeFrameRangeItem SelectedTimeRangeItem
    {
        // An unset selection reads as the CustomRange entry, so GetState treats a query with no
        // range choice as a custom From/To range.
        get => _selectedTimeRangeItem ?? TimeFrameRangeList.First(k => k.Key == EnumDateRangeKey.CustomRange);
        set
        {
            SetProperty(ref _selectedTimeRangeItem, value);
            SaveCommand?.RaiseCanExecuteChanged();
            SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public DelegateCommand<TimeFrameRangeItem> SelectRangeCommand =>
        _selectRangeCommand ??= new DelegateCommand<TimeFrameRangeItem>(ExecuteSelectRangeCommand);

    public DelegateCommand<string> SetCategoryCommand =>
        _setCategoryCommand ??= new DelegateCommand<string>(ExecuteSetCategoryCommand);

    public DelegateCommand ShowRangeDialog => _showRangeDialog ??= new DelegateCommand(ExecuteShowRangeDialog);

    public ObservableCollection<TimeFrameRangeItem> TimeFrameRangeList
    {
        get => _timeFrameRangeList;
        set => SetProperty(ref _timeFrameRangeList, value);
    }

    public DateTime To
    {
        get => _to;
        set
        {
            _dateRangeQueryVm.SetTo(value);
            SetProperty(ref _to, value);
            _dateRangeQueryVm.SetToBlackoutRange();
        }
    }

    /// <summary>
    /// MemberwiseClone shares services, commands and scalar values with the original. The default
    /// criterion, every extra criterion and every alarm row are then cloned, so later edits to this
    /// instance do not alter the snapshot. An alarm list that is still null becomes an empty list
    /// in the clone.
    /// </summary>
    public EventAlarmQueryVm Clone()
    {
        var clone = (EventAlarmQueryVm)MemberwiseClone();
        clone.DefaultCriteria = DefaultCriteria.Clone();
        clone.SearchCriteriaCollection = [];
        SearchCriteriaCollection.ToList().ForEach(v => { clone.SearchCriteriaCollection.Add(v.Clone()); });
        clone.AlarmCollection = [];
        AlarmCollection?.ToList().ForEach(v => { clone.AlarmCollection.Add(v.Clone()); });
        return clone;
    }

    /// <summary>
    /// Returns true only when a snapshot exists and every compared field matches it, meaning
    /// nothing relevant was edited since the snapshot. From and To are not compared on their own; a
    /// custom range shows up through SelectedDays, which contains both formatted dates. Extra
    /// criteria are compared pairwise and in order with SearchForCriteriaComparer.
    /// </summary>
    public bool CompareClone()
    {
        if (CloneAlarmQueryVm == null)
        {
            return false;
        }

        if (QueryName == CloneAlarmQueryVm.QueryName && Category == CloneAlarmQueryVm.Category &&
            IsEvent == CloneAlarmQueryVm.IsEvent && SelectedText == CloneAlarmQueryVm.SelectedText &&
            IsPublic == CloneAlarmQueryVm.IsPublic && IncludeOpenAlarm == CloneAlarmQueryVm.IncludeOpenAlarm &&
            SelectedDays.Equals(CloneAlarmQueryVm.SelectedDays) &&
            DefaultCriteria.SelectedText == CloneAlarmQueryVm.DefaultCriteria.SelectedText &&
            DefaultCriteria.SelectedEventName == CloneAlarmQueryVm.DefaultCriteria?.SelectedEventName &&
            DefaultCriteria.MinSecs.Equals(CloneAlarmQueryVm.DefaultCriteria?.MinSecs) && IsAnd == CloneAlarmQueryVm.IsAnd &&
            DefaultCriteria.BookmarkModel?.SelectedText == CloneAlarmQueryVm.DefaultCriteria?.BookmarkModel?.SelectedText &&
            SearchCriteriaCollection.SequenceEqual(CloneAlarmQueryVm.SearchCriteriaCollection, new SearchForCriteriaComparer()) &&
            DefaultCriteria.IsEqualAdditionalCriteria(CloneAlarmQueryVm.DefaultCriteria))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Detaches and disposes every criterion and drops the combined stream subscription so no
    /// further emissions reach this instance.
    /// </summary>
    public override void Dispose()
    {
        DefaultCriteria?.Dispose();
        SearchCriteriaCollection?.ToList().ForEach(v =>
            {
                v.ValidationChanged -= SearchCriteria_ValidationChanged;
                v.Dispose();
            });
        SearchCriteriaCollection?.Clear();
        _resourceSubscription?.Dispose();
        _resourceSubscription = null;
    }

    /// <summary>
    /// Built from GetState without the error check. For a preset range, StartDate/EndDate stay null
    /// and LastDays carries the day count. For a custom range, LastDays is 0 and both dates are
    /// set. One JSON decode strips the outer string layer that GetState adds, leaving the query
    /// JSON text.
    /// </summary>
    public AlarmSearchRequest GetAlarmSearchRequest()
    {
        var state = GetState();

        return new AlarmSearchRequest
        {
            StartDate = state.StartDate,
            EndDate = state.EndDate,
            LastDays = state.NoOfDays,  
            FetchFromRowNumber = DefaultRowNoToFetch,
            NumberOfRowsToFetch = 50,
            OpreatorType = state.OperatorType,
            QueryJsonData = JsonConvert.DeserializeObject<string>(state.QueryJsonData),
            SortBy = "AlarmStartDate",
            SortOrder = "DESC"
        };
    }

    /// <summary>
    /// Same state conversion as the alarm request; the day count is passed as text, starting at row
    /// 1 and fetching DefaultNoOfRowToFetch rows.
    /// </summary>
    public EventSearchRequest GetEventSearchRequest()
    {
        var state = GetState();

        return new EventSearchRequest
        {
            StartDate = state.StartDate,
            EndDate = state.EndDate,
            days = state.NoOfDays.ToString(),
            queryJsonData = JsonConvert.DeserializeObject<string>(state.QueryJsonData),
            opreatorType = state.OperatorType,
            sourceIds = [],
            eventTypes = [],
            FetchFromRowOrGroupNumber = DefaultRowNoToFetch,
            NumberOfRowsOrGroupsToFetch = DefaultNoOfRowToFetch
        };
    }

    /// <summary>
    /// Converts the editor state into a model for saving or searching. Only when showErrorIfExists
    /// is set can it show the error dialog and return null, so callers passing true must handle a
    /// null result.
    /// </summary>
    public EventAlarmModel GetState(bool showErrorIfExists = false)
    {
        var eventAlarmModel = new EventAlarmModel
        {
            Id = _eventAlarmModel?.Id
        };

        // Example: with Last7Days selected only NoOfDays is set; with CustomRange, NoOfDays is 0
        // and the dates are formatted with DATE_FORMAT, which LoadModelState relies on to tell the
        // two cases apart.
        if (SelectedTimeRangeItem.Key == EnumDateRangeKey.CustomRange)
        {
            eventAlarmModel.EndDate = To.ToString(DATE_FORMAT);
            eventAlarmModel.StartDate = From.ToString(DATE_FORMAT);
            eventAlarmModel.NoOfDays = 0;
        }
        else
        {
            eventAlarmModel.NoOfDays = TimeFrameRangeItem.GetDaysByEnum(SelectedTimeRangeItem.Key);
        }

        eventAlarmModel.EventQueryName = QueryName;
        eventAlarmModel.IsAlarmQuery = !IsEvent;
        eventAlarmModel.OperatorType = IsAnd ? Helpers.ResourceKeys.And : Helpers.ResourceKeys.Or;
        eventAlarmModel.QueryType = IsPublic ? 1 : 0;

        // In event mode, the default criterion always comes first in the list, followed by the
        // extra criteria in display order. LoadModelState reads element 0 back as the default
        // criterion.
        if (IsEvent)
        {
            var eventQueryModel = DefaultCriteria.GetState();
            var eventQueryModelList = new List<EventQueryModel> { eventQueryModel };
            eventQueryModelList.AddRange(SearchCriteriaCollection.Select(v => v.GetState()).ToList());

            // An AND query built from only the default criterion, with exactly one resource ID, is
            // rejected with the error dialog instead of being returned.
            if (showErrorIfExists && IsAnd && eventQueryModelList.Count == 1)
            {
                if (eventQueryModelList.First().ResourceIds?.Length == 1)
                {
                    _dialogService.ShowDialog(_errorDialogVm);
                    return default;
                }
            }

            // The list is serialized and then that JSON text is serialized again, producing a
            // quoted JSON string. Readers therefore decode twice, or once to recover the inner
            // JSON.
            eventAlarmModel.QueryJsonData = JsonConvert.SerializeObject(JsonConvert.SerializeObject(eventQueryModelList));
        }
        else
        {
            // Alarm mode stores one AlarmData entry holding the IDs of the selected rows,
            // excluding the select-all row, plus the open-alarm flag.
            var alarmData = new[]
            {
                new AlarmData
                {
                    AlarmConfigurationID = AlarmCollection
                        .Where(v => v.IsSelected && v != _dummyAlarm)
                        .Select(v => v.Item.ID)
                        .ToArray(),
                    IsOpenAlarmInclude = IncludeOpenAlarm
                }
            };

            eventAlarmModel.QueryJsonData = JsonConvert.SerializeObject(JsonConvert.SerializeObject(alarmData));
        }

        eventAlarmModel.UserID = GlobalState.LoggedInUser;
        return eventAlarmModel;
    }

    /// <summary>
    /// CombineLatest emits only after all four streams have produced a value, and then on any later
    /// change. Sample passes on at most the latest tuple once per second, and the handler runs on
    /// the UI thread. Event models and audit users are refreshed on every emission, but only
    /// criteria created afterwards receive them. Alarms, the saved model and the snapshot are
    /// loaded on the first emission only.
    /// </summary>
    public void LoadResources()
    {
        _resourceSubscription = _eventAlarmModelService.ResourceStream
            .CombineLatest(_eventAlarmService.EventStream, _eventAlarmService.AlarmStream, _searchProvider.CachedAuditUsers,
                (r, e, a, u) => (r, e, a, u)).Sample(TimeSpan.FromSeconds(1)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(v =>
                {
                    var (_, eventModels, alarmModels, auditUserModels) = v;
                    EventModels = eventModels;
                    _auditUserList = auditUserModels;
                    if (!_isStateLoaded)
                    {
                        LoadAlarms(alarmModels);
                        LoadModelState();
                        // The snapshot is taken right after loading, so CompareClone and Restore
                        // measure edits against the state as loaded.
                        CloneAlarmQueryVm = Clone();
                        _isStateLoaded = true;
                    }
                });
    }

    /// <summary>
    /// Writes backing fields directly so that no per-setter command notification fires, then raises
    /// all change notifications together at the end. From and To go through their setters so the
    /// range picker stays in step. A null saved range item stays null and therefore reads as
    /// CustomRange.
    /// </summary>
    public void Restore()
    {
        if (CloneAlarmQueryVm == null)
        {
            return;
        }

        _category = CloneAlarmQueryVm.Category;
        _queryName = CloneAlarmQueryVm.QueryName;
        _selectedTimeRangeItem = CloneAlarmQueryVm._selectedTimeRangeItem;
        _selectedText = CloneAlarmQueryVm.SelectedText;
        _selectedDays = CloneAlarmQueryVm.SelectedDays;
        From = CloneAlarmQueryVm.From;
        To = CloneAlarmQueryVm.To;
        _isEvent = CloneAlarmQueryVm.IsEvent;
        _isPublic = CloneAlarmQueryVm.IsPublic;
        _includeOpenAlarm = CloneAlarmQueryVm.IncludeOpenAlarm;
        _defaultCriteria.Restore(CloneAlarmQueryVm.DefaultCriteria);

        // When there are at least as many criteria as in the snapshot, the shared positions are
        // restored and the surplus is trimmed. Example: 5 current and 3 saved restores indexes 0
        // to 2, then removes index 3 twice, leaving 3. Removed items are not unsubscribed or
        // disposed here.
        if (_searchCriteriaCollection?.Count >= CloneAlarmQueryVm.SearchCriteriaCollection?.Count)
        {
            for (int count = _searchCriteriaCollection.Count, index = 0; index < count; index++)
            {
                if (CloneAlarmQueryVm.SearchCriteriaCollection.Count > index)
                {
                    _searchCriteriaCollection[index].Restore(CloneAlarmQueryVm.SearchCriteriaCollection[index]);
                }
                else
                {
                    _searchCriteriaCollection.RemoveAt(CloneAlarmQueryVm.SearchCriteriaCollection.Count);
                }
            }
        }
        else if (_searchCriteriaCollection != null && CloneAlarmQueryVm.SearchCriteriaCollection != null)
        {
            // Criteria removed since the snapshot are rebuilt from the saved ones.
            for (var index = 0; index < CloneAlarmQueryVm.SearchCriteriaCollection.Count; index++)
            {
                // Positions that still exist are restored in place; missing ones are recreated
                // from the saved criterion's state through GetCriteria, which also subscribes them
                // to validation changes.
                if (index < _searchCriteriaCollection.Count)
                {
                    _searchCriteriaCollection[index].Restore(CloneAlarmQueryVm.SearchCriteriaCollection[index]);
                }
                else
                {
                    _searchCriteriaCollection.Add(GetCriteria(CloneAlarmQueryVm.SearchCriteriaCollection[index].GetState()));
                }
            }
        }

        // Selections are copied index by index only when both lists have the same length. Because
        // _ignorePropChange is not set, each change goes through Alarm_PropertyChanged and keeps
        // SelectedText and the select-all row in step.
        if (AlarmCollection?.Count == CloneAlarmQueryVm.AlarmCollection?.Count &&
            CloneAlarmQueryVm.AlarmCollection != null && AlarmCollection != null)
        {
            for (var i = 0; i < CloneAlarmQueryVm.AlarmCollection.Count; i++)
            {
                AlarmCollection[i].IsSelected = CloneAlarmQueryVm.AlarmCollection[i].IsSelected;
            }
        }

        IsAnd = CloneAlarmQueryVm.IsAnd;

        RaisePropertyChanged(nameof(Category));
        RaisePropertyChanged(nameof(QueryName));
        RaisePropertyChanged(nameof(SelectedTimeRangeItem));
        RaisePropertyChanged(nameof(SelectedText));
        RaisePropertyChanged(nameof(SelectedDays));
        RaisePropertyChanged(nameof(IsEvent));
        RaisePropertyChanged(nameof(IsPublic));
        RaisePropertyChanged(nameof(IsAnd));
        RaisePropertyChanged(nameof(IncludeOpenAlarm));
        RaisePropertyChanged(nameof(DefaultCriteria));
        RaisePropertyChanged(nameof(SearchCriteriaCollection));
    }

    /// <summary>
    /// Detaches this editor from each criterion's validation events and their bookmark validation,
    /// without disposing the criteria.
    /// </summary>
    public void UnSubscribeValidationChanged()
    {
        SearchCriteriaCollection.ToList().ForEach(v =>
        {
            v.ValidationChanged -= SearchCriteria_ValidationChanged;
            v.UnsubscribeBookmarkValidation();
        });
    }

    /// <summary>
    /// Swaps in a new saved model and rebuilds the date range and criteria from it; a null model is
    /// ignored. The name, operator, category and event/alarm mode set by LoadBasicState are not
    /// re-applied here.
    /// </summary>
    public void UpdateModel(EventAlarmModel eventAlarmModel)
    {
        if (eventAlarmModel != null)
        {
            DefaultCriteria?.Dispose();
            SearchCriteriaCollection.ToList().ForEach(v =>
                {
                    v.ValidationChanged -= SearchCriteria_ValidationChanged;
                    v.Dispose();
                });
            SearchCriteriaCollection?.Clear();
            _eventAlarmModel = eventAlarmModel;
            LoadModelState();
        }
    }

    /// <summary>
    /// Alarm queries also require alarm-management permission from the authorization service; event
    /// queries depend only on their own criteria.
    /// </summary>
    public bool Validate()
    {
        return !IsEvent ? ValidateAlarm() && AllowAlarmManagement : ValidateEvent();
    }

    public bool ValidateSearch()
    {
        return !IsEvent ? ValidateAlarmSearch() : ValidateEventSearch();
    }

    /// <summary>
    /// Keeps the select-all row and the selection summary consistent. Toggling the select-all row
    /// copies its state to every row. Toggling any other row sets select-all to true only when no
    /// other row is left unselected. Example: with 3 alarms, 2 selected gives SelectedText "2" plus
    /// the localized selected word, and 1 selected shows that alarm's name.
    /// </summary>
    private void Alarm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (!_ignorePropChange && e.PropertyName == nameof(SelectableVm<AlarmModel>.IsSelected))
        {
            var rvm = sender as SelectableVm<AlarmModel>;
            _ignorePropChange = true;

            if (rvm == _dummyAlarm)
            {
                AlarmCollection.ForEach(v => { v.IsSelected = rvm.IsSelected; });
            }
            else
            {
                _dummyAlarm.IsSelected = !AlarmCollection.Any(v => v != _dummyAlarm && !v.IsSelected);
            }

            var selectedAlarmsList = AlarmCollection.Where(v => v != _dummyAlarm && v.IsSelected).ToList();

            SelectedText = selectedAlarmsList.Count == 0
                ? _localeService.GetLocaleString(Helpers.ResourceKeys.SelectAnAlarm)
                : selectedAlarmsList.Count == 1
                    ? selectedAlarmsList[0].Item.Name
                    : $"{selectedAlarmsList.Count} {_localeService.GetLocaleString(Helpers.ResourceKeys.Selected)}";

            _ignorePropChange = false;
        }
    }

    /// <summary>
    /// The default criterion can never be removed; any extra criterion can.
    /// </summary>
    private bool CanExecuteRemoveCriteriaCommand(SearchForCriteriaVm searchForCriteria)
    {
        return searchForCriteria != DefaultCriteria;
    }

    /// <summary>
    /// A new empty criterion is appended, already wired to validation events by GetCriteria.
    /// </summary>
    private void ExecuteAddCriteriaCommand()
    {
        SearchCriteriaCollection.Add(GetCriteria(new EventQueryModel()));
        SaveCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Discards edits made in the dialog. Its blackout list is cleared and its dates are reset to
    /// the committed From/To before hiding, and the display text is rebuilt as a custom range.
    /// </summary>
    private void ExecuteCancelCommand()
    {
        _dateRangeQueryVm.BlackoutRangeList = null;
        _dateRangeQueryVm.SetFrom(From);
        _dateRangeQueryVm.SetTo(To);
        _dialogService.HideDialog(_dialogVm);
        SetCustomRange();
    }

    private void ExecuteDialogErrorConfirmationCommand()
    {
        _dialogService.HideDialog(_errorDialogVm);
    }

    /// <summary>
    /// Commits the dialog's dates through the From/To setters, which also push them back into the
    /// picker, and marks the range as custom.
    /// </summary>
    private void ExecuteOkCommand()
    {
        _dialogService.HideDialog(_dialogVm);
        From = _dateRangeQueryVm.From;
        To = _dateRangeQueryVm.To;
        SetCustomRange();
    }

    private void ExecuteRemoveCriteriaCommand(SearchForCriteriaVm searchForCriteria)
    {
        searchForCriteria.ValidationChanged -= SearchCriteria_ValidationChanged;
        SearchCriteriaCollection.Remove(searchForCriteria);
        SaveCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A preset sets To to now before computing From, because GetFromDateRange subtracts from To.
    /// CustomRange instead opens the picker. In both cases SelectedDays is finally set to the
    /// chosen item's display text, replacing what SetCustomRange wrote; a later OK or Cancel in the
    /// dialog rewrites it with the dates.
    /// </summary>
    private void ExecuteSelectRangeCommand(TimeFrameRangeItem timeFrameRangeItem)
    {
        _selectedTimeRangeItem = timeFrameRangeItem;
        _eumDateRangeKey = timeFrameRangeItem.Key;
        if (_eumDateRangeKey != EnumDateRangeKey.CustomRange)
        {
            To = DateTime.Now;
            From = GetFromDateRange(_eumDateRangeKey);
        }

        if (_eumDateRangeKey == EnumDateRangeKey.CustomRange)
        {
            ExecuteShowRangeDialog();
            SetCustomRange();
        }

        SelectedDays = timeFrameRangeItem.DisplayText;
    }

    /// <summary>
    /// The string "1" selects public; any other value, including null, selects private.
    /// </summary>
    private void ExecuteSetCategoryCommand(string type)
    {
        if (type == PublicTypeKey.ToString())
        {
            Category = _localeService?.GetLocaleString(Helpers.ResourceKeys.Public);
            IsPublic = true;
        }
        else
        {
            Category = _localeService?.GetLocaleString(Helpers.ResourceKeys.Private);
            IsPublic = false;
        }
    }

    /// <summary>
    /// The picker's range limits are reset before every showing of the dialog.
    /// </summary>
    private void ExecuteShowRangeDialog()
    {
        _dateRangeQueryVm.ResetRangeLimit();
        _dialogService.ShowDialog(_dialogVm);
    }

    /// <summary>
    /// Every criterion gets a fresh list of event view models built from the current EventModels,
    /// plus the current audit users. Its ValidationChanged subscription is the one removed in
    /// Dispose, UpdateModel, removal and UnSubscribeValidationChanged. A null model yields an empty
    /// criterion.
    /// </summary>
    private SearchForCriteriaVm GetCriteria(EventQueryModel eventQueryModel)
    {
        var model = new SearchForCriteriaVm(_localeService, _dialogService, _eventAlarmModelService, _resourceService)
        {
            EventCollection = new ObservableCollection<Common.UI.ViewModels.EventVm>(EventModels.Select(m => new Common.UI.ViewModels.EventVm(m))),
            AuditUsers = _auditUserList
        };

        model.ValidationChanged += SearchCriteria_ValidationChanged;

        if (eventQueryModel != null)
        {
            model.LoadQueryModel(eventQueryModel);
        }

        return model;
    }

    /// <summary>
    /// Example: Last14Days with To at noon today gives noon fourteen days earlier; a key missing
    /// from the table gives To minus three hours.
    /// </summary>
    private DateTime GetFromDateRange(EnumDateRangeKey key)
    {
        return _dateRangeDict.TryGetValue(key, out int value) ? To.AddDays(-value) : To.AddHours(-3);
    }

    private void InitializeDateRange()
    {
        TimeFrameRangeList = new ObservableCollection<TimeFrameRangeItem>
        {
            new TimeFrameRangeItem
            {
                DisplayText = _localeService.GetLocaleString(Helpers.ResourceKeys.CustomDateRange),
                Key = EnumDateRangeKey.CustomRange,
                SelectRangeCommand = SelectRangeCommand
            },
            new TimeFrameRangeItem
            {
                DisplayText = _localeService.GetLocaleString(Helpers.ResourceKeys.Last1Day),
                Key = EnumDateRangeKey.Last1Day,
                SelectRangeCommand = SelectRangeCommand
            },
            new TimeFrameRangeItem
            {
                DisplayText = _localeService.GetLocaleString(Helpers.ResourceKeys.Last7Days),
                Key = EnumDateRangeKey.Last7Days,
                SelectRangeCommand = SelectRangeCommand
            },
            new TimeFrameRangeItem
            {
                DisplayText = _localeService.GetLocaleString(Helpers.ResourceKeys.Last14Days),
                Key = EnumDateRangeKey.Last14Days,
                SelectRangeCommand = SelectRangeCommand
            },
            new TimeFrameRangeItem
            {
                DisplayText = _localeService.GetLocaleString(Helpers.ResourceKeys.Last30Days),
                Key = EnumDateRangeKey.Last30Days,
                SelectRangeCommand = SelectRangeCommand
            }
        };
    }

    /// <summary>
    /// The select-all row is placed at index 0 and every row, including it, is hooked to
    /// Alarm_PropertyChanged. The summary text is reset to the "select an alarm" prompt, which
    /// LoadModelState may then overwrite.
    /// </summary>
    private void LoadAlarms(List<AlarmModel> alarmModels)
    {
        _dummyAlarm = new SelectableVm<AlarmModel>(new AlarmModel { Name = Helpers.ResourceKeys.Name });
        var listItems = new List<SelectableVm<AlarmModel>> { _dummyAlarm };
        listItems.AddRange(alarmModels.Select(a => new SelectableVm<AlarmModel>(a)).ToList());
        listItems.ForEach(v => { v.PropertyChanged += Alarm_PropertyChanged; });
        AlarmCollection = new List<SelectableVm<AlarmModel>>(listItems);
        ResourceCollectionView = CollectionViewSource.GetDefaultView(AlarmCollection);
        SelectedText = _localeService.GetLocaleString(Helpers.ResourceKeys.SelectAnAlarm);
    }

    /// <summary>
    /// Applies only the fields that need no stream data. Operator matching is case-insensitive, and
    /// the category text follows IsPublic.
    /// </summary>
    private void LoadBasicState()
    {
        if (_eventAlarmModel != null)
        {
            IsAnd = Helpers.ResourceKeys.And.Equals(_eventAlarmModel.OperatorType, StringComparison.OrdinalIgnoreCase);
            IsEvent = !_eventAlarmModel.IsAlarmQuery;
            IsPublic = _eventAlarmModel.QueryType == PublicTypeKey;
            QueryName = _eventAlarmModel.EventQueryName;
            Category = IsPublic ? _localeService?.GetLocaleString(Helpers.ResourceKeys.Public)
                : _localeService?.GetLocaleString(Helpers.ResourceKeys.Private);
        }
    }

    /// <summary>
    /// Requires TimeFrameRangeList, and for alarm queries AlarmCollection, to exist already. A
    /// NoOfDays of 0 means a custom range: each stored date that fails to parse falls back to three
    /// hours ago or now. Any other value selects the range item whose key equals that number cast
    /// to the enum.
    /// </summary>
    private void LoadModelState()
    {
        if (_eventAlarmModel != null)
        {
            if (_eventAlarmModel.NoOfDays == 0)
            {
                From = DateTime.TryParseExact(_eventAlarmModel.StartDate, DATE_FORMAT,
                    CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime outFrom)
                    ? outFrom
                    : DateTime.Now.AddHours(-3);

                To = DateTime.TryParseExact(_eventAlarmModel.EndDate, DATE_FORMAT,
                    CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime outTo)
                    ? outTo
                    : DateTime.Now;

                SetCustomRange();
            }
            else
            {
                _selectedTimeRangeItem = TimeFrameRangeList.FirstOrDefault(s => s.Key.Equals((EnumDateRangeKey)_eventAlarmModel.NoOfDays));
                SelectedDays = _selectedTimeRangeItem.DisplayText;
            }

            if (_eventAlarmModel.IsAlarmQuery)
            {
                if (_eventAlarmModel?.QueryJsonData != null)
                {
                    // Row selections are applied with the change handler suppressed, so the
                    // summary text and open-alarm flag are computed here in one pass instead of
                    // once per row.
                    _ignorePropChange = true;
                    var alarmData = JsonConvert.DeserializeObject<AlarmData[]>(JsonConvert
                        .DeserializeObject<string>(_eventAlarmModel.QueryJsonData)).FirstOrDefault();

                    if (alarmData?.AlarmConfigurationID != null)
                    {
                        AlarmCollection.ForEach(v => { v.IsSelected = alarmData.AlarmConfigurationID.Contains(v.Item.ID); });

                        var selectedAlarmsList = AlarmCollection.Where(v => v != _dummyAlarm && v.IsSelected).ToList();

                        SelectedText = selectedAlarmsList.Count == 0
                            ? _localeService.GetLocaleString(Helpers.ResourceKeys.SelectResources)
                            : selectedAlarmsList.Count == 1
                                ? selectedAlarmsList[0].Item.Name
                                : $"{selectedAlarmsList.Count} {_localeService.GetLocaleString(Helpers.ResourceKeys.Selected)}";

                        IncludeOpenAlarm = alarmData.IsOpenAlarmInclude;
                    }

                    _ignorePropChange = false;
                }

                // Alarm queries still get an empty default criterion, so DefaultCriteria is
                // non-null after every load path.
                DefaultCriteria = GetCriteria(null);
            }
            else
            {
                if (_eventAlarmModel?.QueryJsonData != null)
                {
                    // The stored data is decoded twice, undoing the double serialization in
                    // GetState. Element 0 becomes the default criterion and any further elements
                    // become extra criteria in order.
                    var eventQueryArr = JsonConvert
                        .DeserializeObject<EventQueryModel[]>(JsonConvert.DeserializeObject<string>(_eventAlarmModel.QueryJsonData));

                    for (var index = 0; index < eventQueryArr.Length; index++)
                    {
                        if (index == 0)
                        {
                            DefaultCriteria = GetCriteria(eventQueryArr[index]);
                        }
                        else
                        {
                            SearchCriteriaCollection.Add(GetCriteria(eventQueryArr[index]));
                        }
                    }
                }
                else
                {
                    DefaultCriteria = GetCriteria(null);
                }
            }
        }
        else
        {
            DefaultCriteria = GetCriteria(null);
        }
    }

    /// <summary>
    /// Any criterion's validity change makes the externally supplied save and search commands
    /// re-check CanExecute.
    /// </summary>
    private void SearchCriteria_ValidationChanged()
    {
        SaveCommand?.RaiseCanExecuteChanged();
        SearchCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Forces the CustomRange item and formats From and To with the base DateTimeFormat, e.g.
    /// "{From} , {To}".
    /// </summary>
    private void SetCustomRange()
    {
        _selectedTimeRangeItem = TimeFrameRangeList.First(k => k.Key == EnumDateRangeKey.CustomRange);
        SelectedDays = string.Format(SelectedTextFormat, From.ToString(DateTimeFormat), To.ToString(DateTimeFormat));
    }

    /// <summary>
    /// Needs a non-blank name, an alarm summary other than the prompt, and a chosen range other
    /// than the prompt.
    /// </summary>
    private bool ValidateAlarm()
    {
        return !string.IsNullOrWhiteSpace(QueryName) &&
                SelectedText != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectAnAlarm) &&
                SelectedDays != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);
    }

    private bool ValidateAlarmSearch()
    {
        return !string.IsNullOrWhiteSpace(QueryName) &&
                SelectedText != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectAnAlarm) &&
                SelectedDays != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);
    }

    /// <summary>
    /// The value emitted by the stream is not used; each emission re-reads the permission from the
    /// authorization service.
    /// </summary>
    private void ValidateAuthZ(bool state)
    {
        AllowAlarmManagement = _authZService.AllowAlarmManagement;
    }

    /// <summary>
    /// Extra criteria are valid when there are none, or when each one has an event and a resource
    /// selection other than the prompt. The default criterion must pass its own Validate, and the
    /// name and range must also be set.
    /// </summary>
    private bool ValidateEvent()
    {
        var criteriaValid = SearchCriteriaCollection.Count <= 0 || !SearchCriteriaCollection.Any(v =>
            v.SelectedEvent == null || v.SelectedText == _localeService.GetLocaleString(Helpers.ResourceKeys.SelectResources));

        return DefaultCriteria?.Validate() == true && criteriaValid && !string.IsNullOrWhiteSpace(QueryName) &&
               SelectedDays != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);
    }

    private bool ValidateEventSearch()
    {
        var criteriaValid = SearchCriteriaCollection.Count <= 0 || !SearchCriteriaCollection.Any(v =>
            v.SelectedEvent == null || v.SelectedText == _localeService.GetLocaleString(Helpers.ResourceKeys.SelectResources));

        return !string.IsNullOrWhiteSpace(QueryName) && DefaultCriteria?.Validate() == true && criteriaValid &&
               SelectedDays != _localeService.GetLocaleString(Helpers.ResourceKeys.SelectDays);
    }
}

/*
 * Backs a search results screen in one of two modes, chosen by which constructor runs. In event
 * mode the server pages the results: changing CurrentPage, DisplayCount or the sort calls
 * RefreshPage, which fetches one page through GetEventSearchResult and rebuilds CollectionView,
 * PageSummary and the paging commands in LoadEventSearchResult. In alarm mode the rows only grow:
 * NextAlarmPageCommand pushes the shared request into a sampled stream, FetchAlarms runs the
 * search, and AddAlarmResults appends the new rows to _resultSet. Setting SelectedAlarm clears the
 * old row selection, then loads the alarm event, builds the triggered and related resource tree
 * into the two floating screens, and fetches additional info and procedure actions. Dispose ends
 * the stream subscriptions, detaches row handlers and disposes every floating pane.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using Prism.Commands;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Enums;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;
using Window = System.Windows.Window;

namespace Dravavik.Search.ViewModels;

public class EventAlarmSearchResultVm : ModuleVmBase
{
    /// <summary>
    /// Filled with the first row number, the last row number and the total. For example, page 3 of
    /// 45 results at 20 per page gives "41-45 of 45 items".
    /// </summary>
    private const string SummaryFormat = "{0}-{1} of {2} items";
    /// <summary>
    /// Set only by the alarm constructor and null in event mode. Its FetchFromRowNumber is
    /// rewritten before each next-page request, so every request pushed into the stream is this
    /// same instance.
    /// </summary>
    private readonly AlarmSearchRequest _alarmSearchRequest;
    private readonly IAlarmService _alarmService;
    private readonly DialogVm _alertDialogVm;
    /// <summary>
    /// Fed by ExecuteNextAlarmPageCommand and read by the alarm constructor's Sample subscription,
    /// so at most one request per 500 ms reaches FetchAlarms.
    /// </summary>
    private readonly Subject<AlarmSearchRequest> _searchRequestStream = new();
    private readonly IConfigService _configService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// In event mode this holds the resource stream subscription. In alarm mode it holds a
    /// CompositeDisposable of the sampled request stream and three service streams.
    /// ExecuteNextAlarmPageCommand shows the spinner only when it is set.
    /// </summary>
    private readonly IDisposable? _disposable;
    private readonly IEventAlarmExportService _eventAlarmExportService;

    private readonly IEventAlarmService _eventAlarmService;
    private readonly List<EventModel> _eventModels;
    /// <summary>
    /// Set only by the event constructor. GetEventSearchResult rewrites its fetch window and sort
    /// order before every page request.
    /// </summary>
    private readonly EventSearchRequest? _eventSearchRequest;
    private readonly IResourceService _resourceService;
    private List<EventAlarmActionVm>? _alarmActionCollection = [];
    private AlarmAdditionalInfo? _alarmAdditionalInfo;
    /// <summary>
    /// Last alarm event loaded by SetSelectedAlarmData. SetAlarmAdditionalInfo reads its SourceID
    /// to find the resource that raised the alarm.
    /// </summary>
    private AlarmEvent? _alarmEvent;
    /// <summary>
    /// Number of alarm batches loaded so far. It starts at 1 because the constructor's rows count
    /// as the first batch, and FetchAlarms raises it only when a fetch returns rows.
    /// </summary>
    private int _alarmResultPage = 1;
    /// <summary>
    /// Set when a next-page request is queued and cleared in the stream subscription's finally
    /// block. While it is set, further next-page commands are dropped.
    /// </summary>
    private bool _isFetchingAlarms;
    private List<AlarmModel>? _alarmModels;
    private DelegateCommand? _alarmSearchCommand;
    private AlarmSearchResultVm? _alarmSearchResults;

    private DelegateCommand<object>? _alarmSearchResultsRowSelectionChanged;
    /// <summary>
    /// Latest alarm configuration list from the alarm service. It is matched on
    /// AlarmConfigurationID to get priority and related resources, and it is passed to alarm
    /// exports.
    /// </summary>
    private List<AlarmSearchModel>? _cachedAlarms;

    private DelegateCommand<DraggableResource?>? _changeResourceCommand;
    /// <summary>
    /// One-based page number; the page commands enable and disable against it.
    /// </summary>
    private int _currentPage = 1;

    private ICollectionView? _collectionView;

    private DelegateCommand? _dialogOkCommand;
    /// <summary>
    /// Page size. The constructor offers 10, 20 or 30 through ItemsToDisplay.
    /// </summary>
    private int _displayCount = 10;

    private DelegateCommand<EventAlarmActionVm>? _downloadProcedureCommand;

    /// <summary>
    /// Single pane used when one event is played through PlayCommand or SelectionChangedCommand.
    /// </summary>
    private FloatingResourceVm _floatingResourceEventSearch = new(null);
    /// <summary>
    /// Rows of the current event page, replaced on every RefreshPage. The first row's TotalRecord
    /// is read as the total count of all pages.
    /// </summary>
    private EventSearchResult[]? _eventSearchResults;
    private DelegateCommand<string>? _exportCommand;
    private IFileService _fileService;
    private DelegateCommand? _firstPage;

    /// <summary>
    /// Panes for playing several selected events at once; PlaySelectedResources disposes and
    /// rebuilds them on each run.
    /// </summary>
    private ObservableCollection<FloatingResourceVm>? _floatingResourceVms = [];

    private int _floatingResourceVmsCount = 0;
    /// <summary>
    /// Screens 1 and 2 show the triggered and related resources of the selected alarm, and
    /// ExecuteChangeResource can swap what either one shows.
    /// </summary>
    private FloatingResourceVm _floatingResourceVmScreen1 = new(null);
    private FloatingResourceVm _floatingResourceVmScreen2 = new(null);

    private DelegateCommand<int?>? _gotoPage;

    private object[]? _groupResultSet;
    private bool _isExecutingPlaySelectedCommand;
    private bool _isExporting;
    private bool _isGroupQuery;
    private DelegateCommand? _lastPage;

    private DelegateCommand<EventSearchResult>? _multiSelectionCommand;
    private DelegateCommand? _nextPage;

    private NoResultVm? _noResultVm;

    private string? _pageSummary;

    private DelegateCommand<object>? _playCommand;
    private bool _playOnlyOneResource = true;

    private DelegateCommand? _playSelectedCommand;
    private DelegateCommand? _previousPage;

    /// <summary>
    /// Keyed "Triggered" and "Related" by CreateResourceTree; the "Triggered" value may be null.
    /// </summary>
    private Dictionary<string, List<ResourceVm>?>? _resources;

    /// <summary>
    /// Alarm rows shown in CollectionView in alarm mode; AddAlarmResults replaces it with a longer
    /// array for each new batch.
    /// </summary>
    private object[]? _resultSet;

    // alarms setup
    private ISearchProvider _searchProvider;
    private AlarmSearchResultDetails? _selectedAlarm;
    private DelegateCommand<object>? _selectionChangedCommand;
    private bool _showDescriptionBox;

    private DelegateCommand<Tuple<string, ListSortDirection>>? _sortingCommand;
    /// <summary>
    /// Column key set by the sorting command.
    /// </summary>
    private string? _sortBy = string.Empty;
    /// <summary>
    /// Defaults to Ascending, the enum's zero value, so the first fetch sends "asc".
    /// </summary>
    private ListSortDirection _sortOrder;
    private DelegateCommand<string>? _toggleOptionsCommand;
    private DelegateCommand<string>? _togglePlayCommand;
    private int _totalPages;

    /// <summary>
    /// Kept in step with each row's IsSelected by RefreshSelectedEventsList, with no duplicates.
    /// </summary>
    public List<EventSearchResult> SelectedEventSearchResults { get; set; } = [];

    /// <summary>
    /// Event-mode constructor: shows the first page that was passed in and leaves every alarm-mode
    /// member null.
    /// </summary>
    public EventAlarmSearchResultVm(
        EventSearchResult[]?            eventSearchResults,
        IEventAlarmService              eventAlarmService,
        EventSearchRequest              eventSearchRequest,
        IResourceService                resourceService,
        IDialogService                  dialogService,
        IFileService                    fileService,
        IEventAlarmExportService        eventAlarmExportService)
    {
        _fileService                  = fileService;
        _eventSearchRequest           = eventSearchRequest;
        _resourceService              = resourceService;
        _eventAlarmExportService      = eventAlarmExportService;
        _dialogService                = dialogService;
        _eventAlarmService            = eventAlarmService;
        // A null result array becomes empty, so later enumeration and Length checks run without a
        // null check.
        _eventSearchResults           = eventSearchResults ?? [];
        
        // Taken from the container rather than from a parameter.
        _configService                = ContainerLocator.Container.Resolve<IConfigService>();

        // The first row alone decides grouping: if it has a GroupID, the whole set is grouped into
        // one entry per GroupID.
        IsGroupQuery = eventSearchResults is { Length: > 0 } &&
                       eventSearchResults[0].GroupID != null;

        SetDisplayCountRange();
        // The field already holds 10, so SetProperty sees no change and skips its refresh
        // callback. No server fetch happens here; the next line displays the results that were
        // passed in.
        DisplayCount = 10;
        LoadEventSearchResult(_eventSearchResults);
        // Each resource stream emission recomputes the icons of the current rows on the thread
        // pool.
        _disposable = resourceService.ResourceStream.Subscribe(_ =>
        {
            UpdateResourceIcons();
        });

        // Shown by PlaySelectedResources when more than six events are to be played. OK and Cancel
        // both only hide it.
        _alertDialogVm = new DialogVm
        {
            Margin      = new Thickness(0, 200, 0, 0),
            Width       = 400,
            Height      = 200,
            Content     = new AlertVm
            {
                Content             = _localeService.GetLocaleString("play_max_selection_warning"),
                OkContent           = "Ok",
                IsAddonButtonVisible = false,
                IsCancelVisible     = false
            },
            ShowHeader  = true,
            Header      = _localeService.GetLocaleString("EventQuery"),
            OkCommand   = DialogOkCommand,
            CancelCommand = DialogOkCommand
        };
    }

    /// <summary>
    /// Alarm-mode constructor: shows the rows already found and wires up loading of further batches
    /// and service state.
    /// </summary>
    public EventAlarmSearchResultVm(
        AlarmSearchResultVm?     alarmSearchResultVm,
        AlarmSearchRequest?      alarmSearchRequest,
        IEventAlarmService       eventAlarmService,
        IDialogService           dialogService,
        ISearchProvider          searchProvider,
        IResourceService         resourceService,
        IAlarmService            alarmService,
        IFileService             fileService,
        IEventAlarmExportService eventAlarmExportService,
        List<EventModel>         eventModels)
    {
        _fileService             = fileService;
        _eventAlarmExportService = eventAlarmExportService;
        _eventModels             = eventModels;
        _dialogService           = dialogService;
        _eventAlarmService       = eventAlarmService;
        _searchProvider          = searchProvider;
        _resourceService         = resourceService;
        _alarmService            = alarmService;
        _alarmSearchRequest      = alarmSearchRequest;
        _alarmSearchResults      = alarmSearchResultVm;
        // An absent result view model starts the list empty, so AddAlarmResults can still append
        // to it.
        _resultSet               = alarmSearchResultVm?.AlarmQuerySearchResult ?? [];
        _configService           = ContainerLocator.Container.Resolve<IConfigService>();

        LoadAlarmSearchResult();

        // Sample passes on only the latest request in each 500 ms window, so quick repeated scroll
        // triggers produce one fetch.
        _disposable = _searchRequestStream
            .Sample(TimeSpan.FromMilliseconds(500))
            .Subscribe(async void (v) =>
            {
                // Any failure only hides the spinner. The finally block always clears the fetching
                // flag, so a failed batch can be requested again.
                try
                {
                    await FetchAlarms(v);
                }
                catch (Exception)
                {
                    HideProgressSpinner();
                }
                finally
                {
                    _isFetchingAlarms = false;
                }
            });
        // These subscriptions are combined into _disposable, so Dispose ends them as well.
        IDisposable cachedAlarmsSubscription = _alarmService.CachedAlarms.Subscribe(v => { _cachedAlarms = v; });
        // The latest list replaces the cached one each time the stream emits.
        IDisposable alarmStreamSubscription = _eventAlarmService.AlarmStream.Subscribe(x => _alarmModels = x);
        IDisposable resourceSubscription = resourceService.ResourceStream.Subscribe(v =>
        {
            // Icon lookup runs off the emitting thread for the initial alarm rows.
            Task.Run(() =>
            {
                UpdateAlarmResultsResourceIcons(alarmSearchResultVm);
            });
        });
        // Wraps the sampled subscription with the three service subscriptions so one Dispose call
        // ends all four.
        _disposable = new CompositeDisposable(_disposable!, cachedAlarmsSubscription, alarmStreamSubscription, resourceSubscription);
    }

    public List<EventAlarmActionVm>? AlarmActionCollection
    {
        get => _alarmActionCollection;
        set => SetProperty(ref _alarmActionCollection, value);
    }

    public AlarmAdditionalInfo? AlarmAdditionalInfo
    {
        get => _alarmAdditionalInfo;
        set
        {
            SetProperty(ref _alarmAdditionalInfo, value);
            // Runs after every assignment, including an unchanged value, and derives labels and
            // image URLs in place on the new info object.
            SetAlarmAdditionalInfo();
        }
    }

    public AlarmSearchResultVm? AlarmSearchResults
    {
        get => _alarmSearchResults;
        set => SetProperty(ref _alarmSearchResults, value);
    }

    public DelegateCommand<object?>? AlarmSearchResultsRowSelectionChanged =>
        _alarmSearchResultsRowSelectionChanged ??= new DelegateCommand<object?>(ExecuteAlarmSearchResultsRowSelectionChanged);

    /// <summary>
    /// True only when the first row's event type passes CanRender, which leaves out sensor,
    /// analytics and several other event types.
    /// </summary>
    public bool CanShowPlayAllSelected => _eventSearchResults is { Length: > 0 } && CanRender(_eventSearchResults[0].EventType);

    public DelegateCommand<DraggableResource?> ChangeResourceCommand =>
        _changeResourceCommand ??= new DelegateCommand<DraggableResource?>(ExecuteChangeResource, CanExecuteChangeResource);

    public ICollectionView? CollectionView
    {
        get => _collectionView;
        set => SetProperty(ref _collectionView, value);
    }

    public int CurrentPage
    {
        get => _currentPage;
        // Only a changed value fetches the page from the server. Cancellation is handled inside
        // RefreshPage, and any other failure is dropped here.
        set => SetProperty(ref _currentPage, value, async () =>
        {
            try
            {
                await RefreshPage();
            }
            catch (Exception)
            {
                // ignored
            }
        });
    }

    public DelegateCommand DialogOkCommand =>
        _dialogOkCommand ??= new DelegateCommand(ExecuteDialogOkCommand);

    public int DisplayCount
    {
        get => _displayCount;
        // Recomputes TotalPages from the new size and clamps the page by writing the field
        // directly, so CurrentPage's own fetch does not run as well. For example, 45 results on
        // page 5 at size 10, switched to size 20, gives 3 pages: the page becomes 3 and one fetch
        // follows.
        set => SetProperty(ref _displayCount, value, async () =>
        {
            try
            {
                SetTotalPage();
                if (_currentPage > TotalPages)
                {
                    _currentPage = TotalPages;
                    RaisePropertyChanged(nameof(CurrentPage));
                }
                await RefreshPage();
            }
            catch (Exception)
            {
                // ignored
            }
        });
    }

    public DelegateCommand<EventAlarmActionVm> DownloadProcedureCommand =>
        _downloadProcedureCommand ??= new DelegateCommand<EventAlarmActionVm>(DownloadProcedure);

    /// <summary>
    /// Counts selected rows, not distinct groups, because Select does not remove duplicates. Two
    /// selected rows in one group are enough to enable it.
    /// </summary>
    public bool EnablePlayAllButton =>
        IsGroupQuery &&
        _eventSearchResults?.Where(v => v.IsSelected)
            .Select(v => v.GroupID)
            .Count() >= 2;

    public EventSearchResult[]? EventSearchResults
    {
        get => _eventSearchResults;
        set => SetProperty(ref _eventSearchResults, value);
    }

    public DelegateCommand<string> ExportCommand =>
        _exportCommand ??= new DelegateCommand<string>(ExecuteExportCommand);

    /// <summary>
    /// The last-page and next-page commands use TotalPages, and LoadEventSearchResult re-evaluates
    /// all four after each page load.
    /// </summary>
    public DelegateCommand FirstpageCommand =>
        _firstPage ??= new DelegateCommand(ExecuteFirstPageCommand, () => CurrentPage != 1);

    public FloatingResourceVm FloatingResourceEventSearch
    {
        get => _floatingResourceEventSearch;
        set => SetProperty(ref _floatingResourceEventSearch, value);
    }

    public ObservableCollection<FloatingResourceVm>? FloatingResourceVms
    {
        get => _floatingResourceVms;
        set => SetProperty(ref _floatingResourceVms, value);
    }

    public int FloatingResourceVmsCount
    {
        get => _floatingResourceVmsCount;
        set => SetProperty(ref _floatingResourceVmsCount, value);
    }

    public FloatingResourceVm FloatingResourceVmScreen1
    {
        get => _floatingResourceVmScreen1;
        set => SetProperty(ref _floatingResourceVmScreen1, value);
    }

    public FloatingResourceVm FloatingResourceVmScreen2
    {
        get => _floatingResourceVmScreen2;
        set => SetProperty(ref _floatingResourceVmScreen2, value);
    }

    public DelegateCommand<int?> GotoPageCommand =>
        _gotoPage ??= new DelegateCommand<int?>(ExecuteGotoPageCommand);

    public bool IsExporting
    {
        get => _isExporting;
        set => SetProperty(ref _isExporting, value);
    }

    public bool IsGroupQuery
    {
        get => _isGroupQuery;
        set => SetProperty(ref _isGroupQuery, value);
    }

    /// <summary>
    /// Filled with 10, 20 and 30 by SetDisplayCountRange in the event constructor.
    /// </summary>
    public List<int> ItemsToDisplay { get; set; } = null!;

    public DelegateCommand LastPageCommand =>
        _lastPage ??= new DelegateCommand(ExecuteLastPageCommand, () => CurrentPage != TotalPages);

    public DelegateCommand<EventSearchResult>? MultiSelectionCommand =>
        _multiSelectionCommand ??= new DelegateCommand<EventSearchResult>(ExecuteMultiSelectionCommand);

    public DelegateCommand NextAlarmPageCommand =>
        _alarmSearchCommand ??= new DelegateCommand(ExecuteNextAlarmPageCommand);

    public DelegateCommand NextPageCommand =>
        _nextPage ??= new DelegateCommand(ExecuteNextPageCommand, () => CurrentPage < TotalPages);

    public NoResultVm? NoResultVm
    {
        get => _noResultVm;
        set => SetProperty(ref _noResultVm, value);
    }

    public string? PageSummary
    {
        get => _pageSummary;
        set => SetProperty(ref _pageSummary, value);
    }

    public DelegateCommand<object> PlayCommand =>
        _playCommand ??= new DelegateCommand<object>(ExecutePlayCommand);

    public bool PlayOnlyOneResource
    {
        get => _playOnlyOneResource;
        set => SetProperty(ref _playOnlyOneResource, value);
    }

    /// <summary>
    /// Disabled while a play-selected run is in progress and when no selected row is renderable.
    /// </summary>
    public DelegateCommand PlaySelectedCommand =>
        _playSelectedCommand ??= new DelegateCommand(ExecutePlaySelectedCommand, CanExecutePlaySelectedCommand);

    public DelegateCommand PreviousPageCommand =>
        _previousPage ??= new DelegateCommand(ExecutePreviousPageCommand, () => CurrentPage > 1);

    public Dictionary<string, List<ResourceVm>?>? Resources
    {
        get => _resources;
        set => SetProperty(ref _resources, value);
    }

    private bool IsExecutingPlaySelectedCommand
    {
        get => _isExecutingPlaySelectedCommand;
        set => SetProperty(ref _isExecutingPlaySelectedCommand, value);
    }

    public AlarmSearchResultDetails? SelectedAlarm
    {
        get => _selectedAlarm;
        // Only a changed alarm runs the callback. Every row is unselected first, then
        // LoadOrResetSelectedAlarmData loads the new alarm and marks it selected again.
        set => SetProperty(ref _selectedAlarm, value, () =>
        {
            ClearPreviousSelections();
            LoadOrResetSelectedAlarmData();
        });
    }

    /// <summary>
    /// Runs the same single-event play as PlayCommand, but can execute only for the listed sensor
    /// and recognition event types.
    /// </summary>
    public DelegateCommand<object>? SelectionChangedCommand =>
        _selectionChangedCommand ??= new DelegateCommand<object>(ExecutePlayCommand, CanExecuteSelectionChangedCommand);

    public bool ShowDescriptionBox
    {
        get => _showDescriptionBox;
        set => SetProperty(ref _showDescriptionBox, value);
    }

    public DelegateCommand ShowQueryCommand { get; set; } = null!;

    public DelegateCommand<Tuple<string, ListSortDirection>>? SortingCommand =>
        _sortingCommand ??= new DelegateCommand<Tuple<string, ListSortDirection>>(ExecuteSortingCommand);

    public DelegateCommand<string> ToggleOptionsCommand =>
        _toggleOptionsCommand ??= new DelegateCommand<string>(ExecuteToggleOptionsCommand);

    /// <summary>
    /// Plays the selected rows of one group, given its GroupID, and is enabled only while that
    /// group has a selected row.
    /// </summary>
    public DelegateCommand<string> TogglePlayCommand =>
        _togglePlayCommand ??= new DelegateCommand<string>(ExecutePlayUnderGroupCommand, CanExecutePlayUnderGroupCommand);

    public int TotalPages
    {
        get => _totalPages;
        set => SetProperty(ref _totalPages, value);
    }

    /// <summary>
    /// Icons for the new batch are set first on the thread pool. The batch is then concatenated
    /// after the current rows into a new array; for example, 50 existing rows and 50 new rows give
    /// a 100-element array with the old rows first. Any failure leaves the list unchanged.
    /// </summary>
    public async void AddAlarmResults(AlarmSearchResultVm alarmSearchResult)
    {
        try
        {
            await Task.Run(() =>
            {
                UpdateAlarmResultsResourceIcons(alarmSearchResult);
            });
            var data = new object[_resultSet!.Length + alarmSearchResult.AlarmQuerySearchResult!.Length];
            Array.Copy(_resultSet, 0, data, 0, _resultSet.Length);
            Array.Copy(alarmSearchResult.AlarmQuerySearchResult, 0, data, _resultSet.Length,
                alarmSearchResult.AlarmQuerySearchResult.Length);
            _resultSet     = data;
            // A fresh default view over the new array replaces the old one, because the view is
            // bound to an array, not to a growing collection.
            CollectionView = CollectionViewSource.GetDefaultView(_resultSet);
            CollectionView.Refresh();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Besides the subscriptions and panes, the PropertyChanged handlers that GetResultSet attached
    /// to the current page rows are removed here.
    /// </summary>
    public override void Dispose()
    {
        NoResultVm?.Dispose();
        base.Dispose();
        _disposable?.Dispose();
        FloatingResourceEventSearch?.Dispose();
        FloatingResourceVms?.ToList().ForEach(v => v?.Dispose());
        _eventSearchResults?.ToList().ForEach(d => d.PropertyChanged -= D_PropertyChanged);
        FloatingResourceVmScreen1?.Dispose();
        FloatingResourceVmScreen2?.Dispose();
    }

    /// <summary>
    /// The type must be "Html" or "Excel"; any other value does nothing. The alarm request wins
    /// over the event request, and an alarm export also passes resource models, cached alarm
    /// configurations and event models. IsExporting stays set until the export ends or fails.
    /// </summary>
    public async void ExecuteExportCommand(string type)
    {
        try
        {
            IsExporting = true;
            switch (type)
            {
                case "Html":
                    if (_alarmSearchRequest != null)
                    {
                        await _eventAlarmExportService.ExportHtmlAsync(_alarmSearchRequest, _resourceService.ResourceStreamModels,
                           _cachedAlarms, _eventModels);

                        return;
                    }
                    if (_eventSearchRequest != null)
                    {
                        await _eventAlarmExportService.ExportHtmlAsync(_eventSearchRequest);
                        return;
                    }
                    break;
                case "Excel":
                    if (_alarmSearchRequest != null)
                    {
                        await _eventAlarmExportService.ExportExcelAsync(_alarmSearchRequest, _resourceService.ResourceStreamModels,
                            _cachedAlarms,_eventModels);
                        return;
                    }
                    if (_eventSearchRequest != null)
                    {
                        await _eventAlarmExportService.ExportExcelAsync(_eventSearchRequest);
                    }
                    break;
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            IsExporting = false;
        }
    }

    /// <summary>
    /// Runs on the thread pool without being awaited. The query takes the alarm id with input type
    /// Event, and the first returned entry, or null, goes through the property so that
    /// SetAlarmAdditionalInfo runs.
    /// </summary>
    public void GetAdditionalInfo(string alarmId)
    {
        _ = Task.Run(async () =>
           { 
            var alarmAdditionalInfoQuery = new AlarmAdditionalInfoQuery
            {
                Ids       = alarmId,
                InputType = AlarmAdditionalInfoInputType.Event
            };
            var result = await _alarmService.GetAdditionInformation(alarmAdditionalInfoQuery);
            AlarmAdditionalInfo = result is { Length: > 0 } ? result[0] : null;
           });
    }

    /// <summary>
    /// Handles three cases. A card event with a profile image and message gets a cardholder label.
    /// A plate event gets an LPR label, a camera label and two image URLs, then returns. Any other
    /// event gets a sub-event label and the profile image URL.
    /// </summary>
    public void SetAlarmAdditionalInfo()
    {
        if (_alarmAdditionalInfo?.EventDetailObject != null)
        {
            if (!string.IsNullOrWhiteSpace(_alarmAdditionalInfo.EventDetailObject.UserProfileImagePath) &&
                !string.IsNullOrWhiteSpace(_alarmAdditionalInfo.EventDetailObject.Message))
            {
                string[] words = _alarmAdditionalInfo.EventDetailObject.Message.Split(" ");
                // Keeps at most the first two space-separated words. For example, "Alpha Beta
                // entered gate" gives "Alpha Beta", and a one-word message is kept whole.
                _alarmAdditionalInfo.EventDetailObject.CardHolderLabel = words.Length >= 2 ? string.Join(" ", words.Take(2)) : string.Join(" ", words);
            }

            if (_resourceService.ResourceStreamModels != null &&
                !string.IsNullOrWhiteSpace(_alarmAdditionalInfo.EventDetailObject.PlateNumber))
            {
                _alarmAdditionalInfo.EventDetailObject.EventLabel =
                    _localeService?.GetLocaleString(_alarmAdditionalInfo.EventDetailObject.LPRType.ToString());
                // The resource that raised the alarm is matched by comparing its Id string with
                // the loaded alarm event's SourceID; no loaded event means no match.
                ResourceModel? sourceVm = _resourceService.ResourceStreamModels.FirstOrDefault(r => _alarmEvent!=null && r.Id.ToString() == _alarmEvent.SourceID);
                if (sourceVm?.VideoSensor != null)
                {
                    // If that resource has a video sensor, the camera label is the name of the
                    // recorder or partner camera with the sensor's Id; otherwise the event's own
                    // camera name is used.
                    ResourceModel? resource = _resourceService.ResourceStreamModels?.FirstOrDefault(v =>
                        v.ResourceType is ResourceType.CameraRecorder or ResourceType.CameraPartner &&
                        v.Id == sourceVm.VideoSensor.Id);
                    _alarmAdditionalInfo.EventDetailObject.CameraLabel = resource?.Name;
                }
                else
                {
                    _alarmAdditionalInfo.EventDetailObject.CameraLabel = _alarmAdditionalInfo.EventDetailObject.CamName;
                }

                _alarmAdditionalInfo.ImagePath       = _alarmService.GetImageUrl(_alarmAdditionalInfo.EventDetailObject.ImagePath);
                _alarmAdditionalInfo.CutImagePath    = _alarmService.GetImageUrl(_alarmAdditionalInfo.EventDetailObject.CutImagePath);
                return;
            }

            if (_alarmAdditionalInfo.EventDetailObject.SubEventType != null)
            {
                _alarmAdditionalInfo.EventDetailObject.EventLabel =
                    _localeService?.GetLocaleString(_alarmAdditionalInfo.EventDetailObject.SubEventType);
            }

            _alarmAdditionalInfo.ImagePath = _alarmService.GetImageUrl(_alarmAdditionalInfo.EventDetailObject.UserProfileImagePath);
        }
    }

    private static bool CanExecuteChangeResource(DraggableResource? parameter)
    {
        // Only browser, video, audio and map resources can be dropped onto a screen.
        return parameter?.MonitoringResource is
            BrowserResourceVm or VideoResourceVm or AudioResourceVm or MapResourceVm;
    }

    private bool CanExecutePlaySelectedCommand()
    {
        if (_isExecutingPlaySelectedCommand) return false;
        // Requires at least one selected row whose event type passes CanRender.
        return _eventSearchResults?.Any(v => v is { IsSelected: true } && CanRender(v.EventType)) ?? false;
    }

    /// <summary>
    /// Group ids match case-insensitively; the result is true when that group has at least one
    /// selected row.
    /// </summary>
    private bool CanExecutePlayUnderGroupCommand(string queryCategory) =>
        _eventSearchResults?.Where(v =>
                                       string.Equals(v.GroupID, queryCategory, StringComparison.OrdinalIgnoreCase) &&
                                       v.IsSelected)
           .ToList()?.Count > 0;

    private static bool CanExecuteSelectionChangedCommand(object? param)
    {
        return param is EventSearchResult
        {
            EventType: EventType.LPR or EventType.FaceRecognized or EventType.FaceDetected
            or EventType.RtspEventStart
            or EventType.RtspEventEnd
            or EventType.LprWatchListMatched or EventType.VaxAlarmInput
        };
    }

    private bool CanRender(EventType eventType)
    {
        // The listed sensor, analytics, device and recognition types return false and every other
        // type returns true. Play-all and play-selected use this check.
        return eventType switch
        {
            EventType.LPR or EventType.MotionDetected or EventType.EventAnalytics or EventType.FaceRecognized
                or EventType.FaceDetected or EventType.DeviceEvent
                or EventType.RtspEventStart or EventType.RtspEventEnd
                or EventType.LprWatchListMatched or EventType.VaxAlarmInput => false,
            _ => true
        };
    }

    private void ClearPreviousResourceSelections()
    {
        // Each cleared row raises IsSelected, so D_PropertyChanged also removes it from
        // SelectedEventSearchResults.
        foreach (EventSearchResult s in _eventSearchResults)
        {
            s.IsSelected = false;
        }
    }

    private void ClearPreviousSelections()
    {
        // Casts every item in the view to an alarm row, so this is only used in alarm mode.
        foreach (AlarmSearchResultDetails item in CollectionView)
        {
            item.IsSelected = false;
        }
    }

    /// <summary>
    /// Puts the triggering resource under "Triggered" and the configuration's related resources
    /// under "Related", then fills the two screens. For example, a rendered trigger with two
    /// related resources shows the trigger on screen 1 and related[0] on screen 2. With no rendered
    /// trigger, related[0] goes to screen 1 and related[1] to screen 2.
    /// </summary>
    private async Task CreateResourceTree(IReadOnlyList<ResourceModel> resourceList, AlarmEvent? alarmEvent)
    {
        bool triggeredRendered = false;
        // Finds the alarm configuration of the selected alarm; the related resources come from it.
        AlarmSearchModel? alarmSearchModel = _cachedAlarms!.FirstOrDefault(x =>
            x.Id == _selectedAlarm!.AlarmConfigurationID);
        var resources = new Dictionary<string, List<ResourceVm>?>();

        if (alarmEvent != null)
        {
            ResourceModel? sourceModel = resourceList.FirstOrDefault(r => r.Id.ToString() == alarmEvent.SourceID);
            if (sourceModel != null)
            {
                ResourceVm triggered = sourceModel.GetResourceVm(null, false);
                resources.Add("Triggered", [triggered]);
                FloatingResourceVmScreen1.Reset();
                // A streamless source is listed but not rendered, which leaves screen 1 free for a
                // related resource.
                if (!triggered.ResourceModel.IsStreamless())
                {
                    await RenderControl(triggered.GetAssociatedResource(), FloatingResourceVmScreen1);
                    triggeredRendered = true;
                }
            }
            else if (alarmEvent.EventType == (int)EventType.ExternalEvent)
            {
                ResourceVm externalVm = ResourceHelper.GetExternalEventResourceVm(alarmEvent.SourceID);
                resources.Add("Triggered", [externalVm]);
            }
            else
            {
                ResourceVm? partnerVm = ResourceHelper.GetPartnerResourceVm(alarmEvent.SourceID);
                if (partnerVm != null)
                {
                    resources.Add("Triggered", [partnerVm]);
                }
                else
                {
                    ResourceVm? nvrVm = ResourceHelper.GetNvrResourceVm(alarmEvent.SourceID);
                    if (nvrVm != null)
                    {
                        resources.Add("Triggered", [nvrVm]);
                    }
                    else
                    {
                        // The key is still added with a null list, so "Triggered" is always
                        // present when an alarm event exists.
                        resources.Add("Triggered", null);
                    }
                }
            }
        }

        var related = new List<ResourceVm>();
        // Related ids from all extra-data entries are resolved against the resource list, and ids
        // with no matching resource are dropped.
        alarmSearchModel?.AlarmExtraData
           .SelectMany(v => v.RelatedResources)
           .Select(r =>
            {
                ResourceModel? model = resourceList.FirstOrDefault(re => re.Id.ToString() == r);
                return model == null ? null : ResourceHelper.GetResourceVm(model, _systemLogger, true);
            })
           .Where(v => v != null)
           .ToList()
           .ForEach(v => related.Add(v!));
        resources.Add("Related", related);

        if (related.Any())
        {
            if (!triggeredRendered)
            {
                FloatingResourceVmScreen1.Reset();
                await RenderControl(related[0].GetAssociatedResource(), FloatingResourceVmScreen1);
            }
            else
            {
                FloatingResourceVmScreen2.Reset();
                await RenderControl(related[0].GetAssociatedResource(), FloatingResourceVmScreen2);
            }

            if (related.Count > 1 && !triggeredRendered)
            {
                FloatingResourceVmScreen2.Reset();
                await RenderControl(related[1].GetAssociatedResource(), FloatingResourceVmScreen2);
            }
        }

        // Assigned once at the end, so bindings see the complete dictionary in a single change.
        Resources = resources;
    }

    private void D_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(EventSearchResult.IsSelected))
        {
            // Only grouped results show the play-all button, so only they need it re-evaluated.
            if (IsGroupQuery) RaisePropertyChanged(nameof(EnablePlayAllButton));

            RefreshSelectedEventsList(sender as EventSearchResult);
            TogglePlayCommand?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Lets the user pick a target folder, starting at My Documents; the download runs only on OK,
    /// and failures are dropped.
    /// </summary>
    private async void DownloadProcedure(EventAlarmActionVm eventAlarmActionVm)
    {
        try
        {
            using FolderBrowserDialog dialog = new();
            dialog.ShowNewFolderButton = true;
            dialog.RootFolder          = System.Environment.SpecialFolder.MyDocuments;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                string path = dialog.SelectedPath;
                await _alarmService.DownloadProcedure(eventAlarmActionVm.FileId, eventAlarmActionVm.FileName, path);
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void ExecuteAlarmSearchResultsRowSelectionChanged(object? param)
    {
        if (param is AlarmSearchResultDetails s)
        {
            SelectedAlarm           = s;
            SelectedAlarm.IsSelected = true;
        }
    }

    private async void ExecuteChangeResource(DraggableResource? parameter)
    {
        try
        {
            string? metaInfo = parameter?.MetaInfo as string;
            // MetaInfo "1" targets screen 1; any other value, including null, targets screen 2.
            if (metaInfo != null && metaInfo == "1")
            {
                FloatingResourceVmScreen1.Reset();
                await RenderControl((parameter.MonitoringResource as ResourceVm)?.GetAssociatedResource(),
                    FloatingResourceVmScreen1);
            }
            else
            {
                FloatingResourceVmScreen2.Reset();
                await RenderControl((parameter.MonitoringResource as ResourceVm)?.GetAssociatedResource(),
                    FloatingResourceVmScreen2);
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void ExecuteDialogOkCommand()
    {
        _dialogService.HideDialog(_alertDialogVm);
    }

    private void ExecuteFirstPageCommand()
    {
        CurrentPage = 1;
    }

    private void ExecuteGotoPageCommand(int? pageNumber)
    {
        // A null page number leaves the page unchanged.
        if (pageNumber.HasValue) CurrentPage = pageNumber.Value;
    }

    private void ExecuteLastPageCommand()
    {
        CurrentPage = TotalPages;
    }

    private void ExecuteMultiSelectionCommand(EventSearchResult eventAlarmQueryVm)
    {
        // Flipping IsSelected runs D_PropertyChanged, which updates the selection list and command
        // states.
        eventAlarmQueryVm.IsSelected = !eventAlarmQueryVm.IsSelected;
    }

    private void ExecuteNextAlarmPageCommand()
    {
        // Uses the last loaded row only to check that rows exist.
        AlarmSearchResultDetails? last = AlarmSearchResults?.AlarmQuerySearchResult.LastOrDefault();
        // Stops once the server marked the results final, nothing has been loaded yet, or a fetch
        // is still pending.
        if (last == null || AlarmSearchResults!.IsFinalResult || _isFetchingAlarms) return;
        _isFetchingAlarms = true;
        if (_disposable != null) ShowProgressSpinner();
        // The offset is batches loaded times batch size. For example, one batch of 50 rows gives
        // 50; after that fetch returns rows the page count is 2 and the next offset is 100.
        _alarmSearchRequest.FetchFromRowNumber = _alarmResultPage * _alarmSearchRequest.NumberOfRowsToFetch;
        _searchRequestStream.OnNext(_alarmSearchRequest);
    }

    private void ExecuteNextPageCommand()
    {
        CurrentPage++;
    }

    private async void ExecutePlayCommand(object? param)
    {
        try
        {
            // Switches the view back to single-pane mode and clears other selections, so only the
            // clicked event stays selected.
            PlayOnlyOneResource = true;
            ClearPreviousResourceSelections();
            if (param is EventSearchResult s)
            {
                s.IsSelected = true;
                await ExecutePlayResource(s, FloatingResourceEventSearch);
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Finds the resource whose Id string equals the event's SourceId and builds a player for its
    /// type, positioned at the event start in UTC. A resource that is not found, or a type not
    /// listed, leaves the pane reset and empty. Only cancellation exceptions are handled here.
    /// </summary>
    private async Task ExecutePlayResource(EventSearchResult item, FloatingResourceVm? floatingResourceVm)
    {
        try
        {
            floatingResourceVm?.Reset();
            ResourceModel? resourceModel = _resourceService.ResourceStreamModels?.FirstOrDefault(r => r.Id.ToString() == item.SourceId);

            ResourceVm? vm;
            switch (resourceModel?.ResourceType)
            {
                case ResourceType.CameraPartner:
                case ResourceType.CameraRecorder:
                {
                    VideoResourceVm? videoVm = await GetVideoResourceVm(resourceModel, item.StartDateTimeObject.ToUniversalTime());
                    if (videoVm != null)
                    {
                        videoVm.ShowSearchButtonsCommand = null;
                        videoVm.Activate();
                        floatingResourceVm.ResourceVm                      = videoVm;
                        floatingResourceVm.ResourceVm.AllowUserInteraction = true;
                    }

                    floatingResourceVm.CanShowCloseIcon = true;
                    break;
                }
                case ResourceType.Audio:
                case ResourceType.AudioRecorder:
                {
                    AudioResourceVm? vm2 = await GetAudioResourceVm(resourceModel, item.StartDateTimeObject.ToUniversalTime());
                    if (vm2 != null)
                    {
                        vm2.Activate();
                        floatingResourceVm.ResourceVm                      = vm2;
                        floatingResourceVm.ResourceVm.AllowUserInteraction = true;
                    }

                    floatingResourceVm.CanShowCloseIcon = true;
                    break;
                }
                case ResourceType.LPRSensorResource:
                {
                    vm = await GetLprSourceVm(item, resourceModel);
                    if (vm != null) vm.Activate();

                    floatingResourceVm.ResourceVm = vm;

                    // Only an LPR view with attached video gets the pane's remove command.
                    if (vm is LPRResourceVm { VideoResourceVm: not null } lprVm)
                    {
                        lprVm.RemoveCommand = floatingResourceVm.RemoveResourceCommand;
                    }

                    if (floatingResourceVm?.ResourceVm != null)
                    {
                        floatingResourceVm.ResourceVm.AllowUserInteraction = true;
                    }

                    floatingResourceVm.CanShowCloseIcon = true;
                    break;
                }
                case ResourceType.VAXDoorResource:
                    vm = GetVaxSourceVm(item, resourceModel);
                    if (vm != null) vm.Activate();

                    floatingResourceVm.ResourceVm = vm;
                    break;
            }
        }
        catch(Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            // ignored
        }
    }

    private async void ExecutePlaySelectedCommand()
    {
        try
        {
            // The flag makes CanExecutePlaySelectedCommand return false, and raising
            // CanExecuteChanged disables the button until the run finishes.
            IsExecutingPlaySelectedCommand = true;
            PlaySelectedCommand.RaiseCanExecuteChanged();
            List<EventSearchResult>? targets = _eventSearchResults?.Where(v => v.IsSelected).ToList();
            if (targets?.Count > 0) await PlaySelectedResources(targets);
            IsExecutingPlaySelectedCommand = false;
            PlaySelectedCommand.RaiseCanExecuteChanged();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private async void ExecutePlayUnderGroupCommand(string queryCategory)
    {
        try
        {
            // Same group match as CanExecutePlayUnderGroupCommand: case-insensitive GroupID and
            // selected.
            List<EventSearchResult>? targets = _eventSearchResults?.Where(v =>
                                                                              string.Equals(v.GroupID, queryCategory,
                                                                                  StringComparison.OrdinalIgnoreCase) &&
                                                                              v.IsSelected).ToList();
            if (targets?.Count > 0) await PlaySelectedResources(targets);
        }
        catch (Exception)
        {
        }
    }

    private void ExecutePreviousPageCommand()
    {
        CurrentPage--;
    }

    private async void ExecuteSortingCommand(Tuple<string, ListSortDirection> parameters)
    {
        try
        {
            // Both values are stored before the refetch. GetEventSearchResult sends only the
            // direction to the server.
            _sortBy    = parameters.Item1;
            _sortOrder = parameters.Item2;
            await RefreshPage();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void ExecuteToggleOptionsCommand(string queryCategory)
    {
        // Flips each row of the group on its own, so a group with one of three rows selected ends
        // with the other two selected.
        _eventSearchResults?.Where(v => string.Equals(v.GroupID, queryCategory, StringComparison.OrdinalIgnoreCase))
           .ToList()
           .ForEach(t => { t.IsSelected = !t.IsSelected; });
    }

    private async Task FetchAlarms(AlarmSearchRequest? alarmSearchRequest)
    {
        // A failure is passed up to the stream subscription, which hides the spinner.
        AlarmSearchResultWrapper? alarmSearchResult = await _eventAlarmService.PerformAlarmSearch(alarmSearchRequest);
        if (alarmSearchResult?.AlarmQuerySearchResult is { Length: > 0 })
        {
            // An empty batch leaves the count unchanged, so the next request uses the same offset
            // again.
            _alarmResultPage++;
            AddAlarmResults((AlarmSearchResultVm)alarmSearchResult);
        }

        HideProgressSpinner();
    }

    /// <summary>
    /// Tries recorded playback at the given time first. If no recording is configured, a plain
    /// audio resource returns null and an audio recorder falls back to live audio.
    /// </summary>
    private async Task<AudioResourceVm?> GetAudioResourceVm(ResourceModel model, DateTime recTime)
    {
        var audResVm = (AudioResourceVm)ResourceHelper.GetResourceVm(model, _systemLogger);
        UIModel? config = await audResVm.ConfigureModelForRecording(recTime, true, true);
        if (config != null)
        {
            audResVm.PlayerSpeed = 1;
            audResVm.IsLive      = false;
            audResVm.UIModel     = config;
            return audResVm;
        }

        if (model.ResourceType == ResourceType.Audio) return null;

        config                = await audResVm.ConfigureModelForRecordingLive();
        audResVm.IsOnSlowSpeed = false;
        audResVm.PlayerSpeed = 1;
        audResVm.UIModel     = config;

        return audResVm;
    }

    /// <summary>
    /// The server pages the results. The 1-based number of CurrentPage's first row or group is sent
    /// to fetch from, and DisplayCount as the batch size, so each page change costs one round trip.
    /// </summary>
    private async Task<EventSearchResult[]?> GetEventSearchResult()
    {
        // Converts the page into a one-based first row or group. For example, DisplayCount 20 and
        // CurrentPage 3 give 20*3-20+1 = 41.
        _eventSearchRequest.FetchFromRowOrGroupNumber = DisplayCount * CurrentPage - DisplayCount + 1;
        _eventSearchRequest.NumberOfRowsOrGroupsToFetch = DisplayCount;
        _eventSearchRequest.SortOrder = _sortOrder == ListSortDirection.Ascending ? "asc" : "desc";
        return await _eventAlarmService.PerformEventSearch(_eventSearchRequest);
    }

    /// <summary>
    /// Returns an LPR view only when the resource has a video sensor, with the camera's recording
    /// at the event time attached where it can be built; otherwise returns null.
    /// </summary>
    private async Task<ResourceVm?> GetLprSourceVm(EventSearchResult item, ResourceModel resourceModel)
    {
        if (resourceModel is not null)
        {
            var lprResVm = (LPRResourceVm)ResourceHelper.GetResourceVm(resourceModel, _systemLogger);

            if (lprResVm.ResourceModel?.VideoSensor != null)
            {
                ResourceModel? resourceModes = lprResVm.GetAssociatedResource();
                if (resourceModes != null)
                {
                    VideoResourceVm? vm = await GetVideoResourceVm(resourceModes, item.StartDateTimeObject.ToUniversalTime());
                    if (vm != null) lprResVm.VideoResourceVm = vm;
                }

                lprResVm.GetAdditionalInfo(item.ID.ToString());
                lprResVm.IsSearchResult = true;
                return lprResVm;
            }
        }

        return null;
    }

    /// <summary>
    /// Gives the one-based first and last row of the current page, with the last clamped to the
    /// total. For example, 45 results, 20 per page, page 3 gives (41, 45).
    /// </summary>
    private (int From, int To) GetPage()
    {
        int to         = DisplayCount * CurrentPage;
        int fromNumber = DisplayCount * CurrentPage - DisplayCount + 1;
        return (fromNumber, to > GetResultLength() ? GetResultLength() : to);
    }

    /// <summary>
    /// The procedure comes from the alarm event's ProcedureID when an event exists, otherwise from
    /// the first acknowledged procedure record. Every action that is not deleted becomes a row with
    /// its first document, and is matched to its handling record by action Id. Failures are
    /// dropped.
    /// </summary>
    private async void GetProcedureDetails(AlarmEvent? alarmEvent)
    {
        try
        {
            ResourceModel? procedure = null;
            Dravavik.Common.Models.Action? action = null;
            string         id        = _selectedAlarm!.AlarmID.ToString();
            List<ResourceModel> procedureModels = _resourceService.ResourceStreamModels!
               .Where(r => r.ResourceType == ResourceType.Procedure).ToList();
            AlarmProcedure[]? procedures = await _alarmService.GetAcknowledgedProcedures(id);

            procedure = alarmEvent != null
                ? procedureModels.FirstOrDefault(p => p.Id.ToString() == alarmEvent.ProcedureID)
                : procedureModels.FirstOrDefault(v =>
                                                     v.Id.ToString() == procedures?.FirstOrDefault()?.ProcedureID);

            // The owner is the user of the last acknowledgement, or the assigned user when there
            // is none.
            if (_selectedAlarm != null) _selectedAlarm.Owner = procedures?.LastOrDefault()?.UserName ?? _selectedAlarm.AssignToUserName;

            if (procedure?.Actions != null)
            {
                var eventList = procedure.Actions.Where(d=>!d.IsDeleted).Select(p =>
                {
                    action = p;
                    Document?        document = action?.Documents?.FirstOrDefault();
                    AlarmProcedure? handleInfo = procedures?.FirstOrDefault(v => v?.ProcedureActionID == action?.Id);
                    var eventAlarmActionVm = new EventAlarmActionVm
                    {
                        ActionName = action?.ActionName,
                        FileName   = document?.DocumentName,
                        FileId     = document?.Id,
                        FileSize   = document?.DocumentSize,
                        FileComment = handleInfo?.AlarmAction.EqualsIgnoreCase("PROCEDURE") == true 
                            ? handleInfo?.Comments 
                            : string.Empty,
                        IsDone = !string.Equals(handleInfo?.HandleDescription,
                                                "Unhandled action", StringComparison.OrdinalIgnoreCase)
                    };
                    eventAlarmActionVm.DownloadProcedureCommand = DownloadProcedureCommand;
                    return eventAlarmActionVm;
                }).ToList();
                AlarmActionCollection = eventList;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Reads the total from the first row, so it needs a non-empty current page.
    /// </summary>
    private int GetResultLength() => _eventSearchResults![0].TotalRecord;

    /// <summary>
    /// Attaches the selection handler to every row. Non-grouped results are returned as they are;
    /// grouped results become one entry per GroupID, holding the group and the first row's
    /// overlapping start and end. For example, rows in groups A, A, B give two entries.
    /// </summary>
    private object[] GetResultSet(EventSearchResult[] eventSearchResults)
    {
        eventSearchResults.ToList().ForEach(d => { d.PropertyChanged += D_PropertyChanged; });
        if (!IsGroupQuery) return eventSearchResults;
        return eventSearchResults.ToList().GroupBy(x => x.GroupID)
           .Select(g => new
                { g.First().GroupID, g, g.First().OverlappingStartDateTime, g.First().OverlappingEndTimeTime })
           .ToArray();
    }

    private object[] GetSortingResults(object[] list)
    {
        return _sortBy switch
        {
            "StartDateTime"    => GetSubsetUsingSortingOrder(list, x => x.StartDateTime),
            "EndDateTime"      => GetSubsetUsingSortingOrder(list, x => x.EndDateTime),
            "EventDescription" => GetSubsetUsingSortingOrder(list, x => x.EventDescription),
            "SourceName"       => GetSubsetUsingSortingOrder(list, x => x.SourceName),
            _                  => list
        };
    }

    private object[]? GetSubset(int from, int to)
    {
        if (GetResultLength() == 0)
            return [];

        object[]? data  = null;
        int       start = from - 1;
        int       end = GetResultLength() > to - 1 ? to - 1 : GetResultLength() - 1;
        if (!IsGroupQuery && !string.IsNullOrWhiteSpace(_sortBy))
        {
            data = GetSortingResults(_resultSet!).RangeSubset(start, end);
        }
        else
        {
            data = IsGroupQuery ? _groupResultSet?.RangeSubset(start, end) : _resultSet?.RangeSubset(start, end);
        }

        return data;
    }

    private object[] GetSubsetUsingSortingOrder(object[] list, Func<EventSearchResult, object> obj)
    {
        object[] rangeSubset = _sortOrder.Equals(ListSortDirection.Ascending)
            ? list.Cast<EventSearchResult>().OrderBy(obj).ToArray()
            : list.Cast<EventSearchResult>().OrderByDescending(obj).ToArray();
        return rangeSubset;
    }

    private async Task<StreamingInfoModel?> GetTargetStreamInfo(string modelId, bool applyRecordingSetting,
                                                                List<StreamingInfoModel> recSIM)
    {
        StreamingInfoModel? targetStreamInfo = recSIM.FirstOrDefault();
        if (applyRecordingSetting)
        {
            Dravavik.Common.Models.Configuration.RecordingSetting recordingSettingValue =
                await _configService.GetRecordingSetting(modelId);
            targetStreamInfo = recordingSettingValue.GetRecordingStreamSetting(recSIM);
        }

        return targetStreamInfo;
    }

    /// <summary>
    /// Builds a door view marked as a search result and requests its additional info for the event;
    /// a missing resource gives null.
    /// </summary>
    private ResourceVm? GetVaxSourceVm(EventSearchResult item, ResourceModel? resourceModel)
    {
        if (resourceModel is not null)
        {
            var vaxResVm = (VAXDoorResourceVm)ResourceHelper.GetResourceVm(resourceModel, _systemLogger);
            vaxResVm.IsSearchResult = true;
            vaxResVm.GetAdditionalInfo(item.ID.ToString());
            return vaxResVm;
        }

        return null;
    }

    /// <summary>
    /// Tries recorded playback at the given time, with masks shown when the camera has any. If no
    /// recording is configured, a partner camera returns null and other cameras fall back to live.
    /// The view is returned even when the live config is null.
    /// </summary>
    private async Task<VideoResourceVm?> GetVideoResourceVm(ResourceModel model, DateTime recTime)
    {
        var vidResVm = (VideoResourceVm)ResourceHelper.GetResourceVm(model, _systemLogger);
        HideVideoResourceCommonOptionsAndCommands(vidResVm);
       
        UIModel? config = await vidResVm.ConfigureModelForRecording(recTime, true, true);
        if (config != null)
        {
            config.Speed                = 1;
            vidResVm.SuppressVisitor    = true;
            vidResVm.UIModel            = config;
            vidResVm.ShowMask           = vidResVm.ResourceModel.Masks?.Any() ?? false;
            vidResVm.IsLive             = false;
            
            await vidResVm.ApplyBookmark(config);
            return vidResVm;
        }

        if (model.ResourceType == ResourceType.CameraPartner) return null;

        config = await vidResVm.ConfigureModelForRecordingLive();
        if (config != null)
        {
            vidResVm.IsOnSlowSpeed                 = false;
            vidResVm.PlayerSpeed = 1;
            
            vidResVm.UIModel = config;

            await vidResVm.ApplyBookmark(config);
        }

        return vidResVm;
    }

    private async Task<ResourceVm?> GetVideoSourceVm(EventSearchResult item)
    {
        ResourceModel? resourceModel = _resourceService.ResourceStreamModels?.FirstOrDefault(r =>
            string.Equals(r.Name, item.SourceName, StringComparison.OrdinalIgnoreCase) &&
            r.ResourceType is ResourceType.CameraRecorder or ResourceType.CameraPartner);
        if (resourceModel != null) return await GetVideoResourceVm(resourceModel, item.StartDateTimeObject.ToUniversalTime());
        return null;
    }

    /// <summary>
    /// Strips camera options, PTZ, 360, search, mask and info commands, so the player only plays.
    /// </summary>
    private void HideVideoResourceCommonOptionsAndCommands(VideoResourceVm vidResVm)
    {
        vidResVm.CanTogglePlaybackMode     = false;
        vidResVm.CanShowCameraOptions      = false;
        vidResVm.CanShowCamera360Commands = false;
        vidResVm.Camera360DisplayViewCommand = null;
        vidResVm.Camera360PresetsCommand     = null;
        vidResVm.PtzZoomInCommand            = null;
        vidResVm.PtzZoomOutCommand           = null;
        vidResVm.PtzPresetsCommand           = null;
        vidResVm.ShowSearchButtonsCommand    = null;
        vidResVm.ShowMasksCommand            = null;
        vidResVm.PlaybackModeCommand         = null;
        vidResVm.ShowVideoInfoCommand        = null;
        vidResVm.PlayerSpeed                 = 1;
    }

    private void LoadAlarmSearchResult()
    {
        // The constructor calls this before any subscription, so the initial rows are bound first.
        CollectionView = CollectionViewSource.GetDefaultView(_resultSet);
        CollectionView.Refresh();
    }

    private void LoadEventSearchResult(EventSearchResult[] data)
    {
        // Null or empty data keeps the previous view, and also keeps GetResultLength from reading
        // an empty array.
        if (data != null && data.Any())
        {
            object[] resultSet = GetResultSet(data);
            SetTotalPage();
            (int from, int to) = GetPage();
            PageSummary        = string.Format(SummaryFormat, from, to, GetResultLength());
            CollectionView     = CollectionViewSource.GetDefaultView(resultSet);
            CollectionView.Refresh();
            FirstpageCommand.RaiseCanExecuteChanged();
            LastPageCommand.RaiseCanExecuteChanged();
            NextPageCommand.RaiseCanExecuteChanged();
            PreviousPageCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// A known configuration with extra data sets the priority and loads the alarm. A known
    /// configuration without extra data loads nothing. An unknown configuration clears the
    /// priority, uses the assignee as owner and still loads. The state text and selection are set
    /// in all three cases.
    /// </summary>
    private async void LoadOrResetSelectedAlarmData()
    {
        try
        {
            if (_selectedAlarm != null)
            {
                var alarmSearchModel = _cachedAlarms!.FirstOrDefault(x => 
                    x.Id == _selectedAlarm.AlarmConfigurationID);
                
                if (alarmSearchModel != null)
                {
                    var alarmExtraData = alarmSearchModel.AlarmExtraData.FirstOrDefault();
                    if (alarmExtraData != null)
                    {
                        _selectedAlarm.Priority = alarmExtraData.Priority;
                        await SetSelectedAlarmData(_selectedAlarm);
                    }
                }
                else
                {
                    _selectedAlarm.Priority = null;
                    _selectedAlarm.Owner = _selectedAlarm.AssignToUserName;
                    await SetSelectedAlarmData(_selectedAlarm);

                }
                // Open when there is no end time; otherwise Closed, with the comments in
                // parentheses when there are any.
                _selectedAlarm.State = !_selectedAlarm.EndDateTime.HasValue
                    ? _localeService.GetLocaleString(ResourceKeys.Open)
                    : _selectedAlarm.Comments != null
                        ? _localeService.GetLocaleString(ResourceKeys.Closed) + "(" + _selectedAlarm.Comments +
                          ")"
                        : _localeService.GetLocaleString(ResourceKeys.Closed);

                _selectedAlarm.IsSelected = true;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
    private async Task PlaySelectedResources(List<EventSearchResult> targets)
    {
        try
        {
            // The old panes are disposed before new ones are built, so each run replaces the
            // previous set.
            FloatingResourceVms?.ToList().ForEach(v => { v?.Dispose(); });
            FloatingResourceVms?.Clear();
            switch (targets?.Count)
            {
                // More than six targets shows the alert and clears the selection instead of
                // playing anything.
                case > 6:
                    _dialogService.ShowDialog(_alertDialogVm);
                    ClearPreviousResourceSelections();
                    break;
                default:
                    FloatingResourceVmsCount = targets?.Count ?? 0;
                    PlayOnlyOneResource = false;
                    foreach (EventSearchResult? item in targets)
                    {
                        EventSearchResult? targettedItem = item;
                        if (item != null)
                        {
                            // Declared before the initializer so that the remove command's lambda
                            // can refer to the pane that owns it.
                            FloatingResourceVm floatingResourceEventSearch = null;
                            floatingResourceEventSearch = new(null)
                            {
                                RemoveResourceCommand = new DelegateCommand(() =>
                                {
                                    floatingResourceEventSearch.Reset();
                                    if (FloatingResourceVms.Contains(floatingResourceEventSearch))
                                    {
                                        FloatingResourceVms.Remove(floatingResourceEventSearch);
                                    }
                                })
                            };

                            await ExecutePlayResource(targettedItem, floatingResourceEventSearch);
                            // A pane is added only when a player was produced, so the pane count
                            // can be lower than FloatingResourceVmsCount.
                            if (floatingResourceEventSearch.ResourceVm != null)
                            {
                                FloatingResourceVms.Add(floatingResourceEventSearch);
                            }
                        }
                    }

                    break;
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            // ignored
        }
    }

    private async Task RefreshPage()
    {
        // The spinner is always hidden in finally. Cancellation is dropped here, and other
        // failures go up to the caller.
        ShowProgressSpinner();
        try
        {
            _eventSearchResults = await GetEventSearchResult();
            LoadEventSearchResult(_eventSearchResults);
        }
        catch(Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            // ignored
        }
        finally
        {
            HideProgressSpinner();
        }
    }

    private void RefreshSelectedEventsList(EventSearchResult? item)
    {
        // Adds or removes the row so that the list matches its IsSelected, without duplicates.
        if (item.IsSelected && !SelectedEventSearchResults.Contains(item))
            SelectedEventSearchResults.Add(item);
        else if (!item.IsSelected && SelectedEventSearchResults.Contains(item))
            SelectedEventSearchResults.Remove(item);
        RaisePropertyChanged(nameof(SelectedEventSearchResults));
        PlaySelectedCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A null model leaves the pane unchanged. A video view is activated only when playback was
    /// configured, and a map view has its player, linking and view options turned off before
    /// activation.
    /// </summary>
    private async Task RenderControl(ResourceModel sourceModel, FloatingResourceVm floatingResourceVm)
    {
        try
        {
            if (sourceModel != null)
            {
                ResourceVm resVm = ResourceHelper.GetResourceVm(sourceModel, _systemLogger);
                switch (resVm)
                {
                    case VideoResourceVm vidResVm:
                    {
                        if (await ShowPlayerWithPlayBack(vidResVm)) resVm.Activate();
                        break;
                    }
                    case MapResourceVm mapVm:
                        mapVm.ShowPlayerOnMap      = false;
                        mapVm.CanNavigateToLinkedHighlight = false;
                        mapVm.CanShowViewOption    = false;
                        resVm.Activate();
                        break;
                    default:
                        resVm.Activate();
                        break;
                }

                floatingResourceVm.ResourceVm           = resVm;
                // Copies this view model's IsHidden onto the new view, then re-enables interaction
                // and close icons on both screens.
                floatingResourceVm.ResourceVm.IsHidden = IsHidden;
                SetUserInteraction();
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
        }
    }

    private void SetDisplayCountRange()
    {
        ItemsToDisplay = [10, 20, 30];
    }

    private async Task SetSelectedAlarmData(AlarmSearchResultDetails selectedAlarm)
    {

        AlarmEvent alarmEvent = await _alarmService.GetAlarmEvent(selectedAlarm.AlarmID);

        _alarmEvent = alarmEvent;
        await CreateResourceTree(_resourceService.ResourceStreamModels, alarmEvent);
        GetAdditionalInfo(selectedAlarm.AlarmID.ToString());
        GetProcedureDetails(alarmEvent);

    }

    private void SetTotalPage()
    {
        // Rounds up and never gives fewer than one page. For example, 45 results at 20 per page
        // gives 3, and 0 results gives 1.
        int totalPages = (int)Math.Ceiling(GetResultLength() * 1.0 / DisplayCount);
        TotalPages = totalPages == 0 ? 1 : totalPages;
    }

    private void SetUserInteraction()
    {
        if (FloatingResourceVmScreen1.ResourceVm != null)
        {
            FloatingResourceVmScreen1.ResourceVm.AllowUserInteraction =
                true;
            FloatingResourceVmScreen1.CanShowCloseIcon = true;
        }

        if (FloatingResourceVmScreen2.ResourceVm != null)
        {
            FloatingResourceVmScreen2.ResourceVm.AllowUserInteraction =
                true;
            FloatingResourceVmScreen2.CanShowCloseIcon = true;
        }
    }

    /// <summary>
    /// Plays the camera's recording from the selected alarm's start time and returns true when
    /// playback was set up. A partner camera does not fall back to live, and other cameras return
    /// true only when a live config exists.
    /// </summary>
    private async Task<bool> ShowPlayerWithPlayBack(VideoResourceVm vidResVm)
    {
        try
        {
            if (vidResVm?.ResourceModel == null || _selectedAlarm == null)
            {
                return false;
            }

            HideVideoResourceCommonOptionsAndCommands(vidResVm);

            ResourceModel sourceModel = vidResVm.ResourceModel;
            ResourceType resourceType = sourceModel.ResourceType;

            UIModel? config = await vidResVm.ConfigureModelForRecording(_selectedAlarm.StartDateTime.Value, true, true);
            if (config != null)
            {
                vidResVm.SuppressVisitor   = true;
                vidResVm.UIModel           = config;
                vidResVm.AllowSearch       = false;
                vidResVm.ShowSearchButtonsCommand= null;
                vidResVm.ShowMask          = vidResVm.ResourceModel.Masks?.Any() ?? false;
                vidResVm.PlayerSpeed       = 1;
                vidResVm.IsLive            = false;

                vidResVm.CanShowCameraOptions = false;
                
                await vidResVm.ApplyBookmark(config);
                return true;
            }

            if (resourceType == ResourceType.CameraPartner)
                return false;
            
            UIModel? bookmarkConfig = await vidResVm.ConfigureModelForRecordingLive();
            if (bookmarkConfig != null)
            {
                vidResVm.IsOnSlowSpeed  = false;
                vidResVm.PlayerSpeed = 1;
                vidResVm.UIModel        = bookmarkConfig;
                return true;
            }
        }
        catch (Exception ex) when(ex is TaskCanceledException or OperationCanceledException)
        {
            //ignore
        }
        return false;
    }

    private void UpdateAlarmResultsResourceIcons(AlarmSearchResultVm? alarmSearchResult)
    {
        if (alarmSearchResult?.AlarmQuerySearchResult is {Length: > 0 })
        {
            foreach (AlarmSearchResultDetails item in alarmSearchResult.AlarmQuerySearchResult)
            {
                // Matches resources by name.
                foreach (ResourceModel r in _resourceService.ResourceStreamModels.Where(r => r.Name != null && r.Name.ToString().Equals(item.ResourceName)).ToList())
                {
                    // Stops at the first online recorder camera or any offline resource; otherwise
                    // each match overwrites the icon, so the last one wins. For example, an online
                    // partner followed by an offline recorder ends with the offline recorder's
                    // icon.
                    if (r is { IsOffline: false, ResourceType: ResourceType.CameraRecorder } || r.IsOffline)
                    {
                        item.ResourceIcon = ResourceHelper.GetResourceVmIconKey(r);
                        break;
                    }

                    item.ResourceIcon = ResourceHelper.GetResourceVmIconKey(r);
                }
            }
        }
    }

    private void UpdateResourceIcons()
    {
        // Runs on the thread pool, matching resources by Id or by name.
        Task.Run(() =>
        {
            if (_eventSearchResults is null)
            {
                return;
            }

            foreach (EventSearchResult item in _eventSearchResults!)
            {
                foreach (ResourceModel r in _resourceService.ResourceStreamModels.Where(r =>
                             r.Id.ToString().Equals(item.SourceId) || r.Name != null &&
                             r.Name.ToString().Equals(item.SourceName)).ToList())
                {
                    if (r is { IsOffline: false, ResourceType: ResourceType.CameraRecorder } || r.IsOffline)
                    {
                        item.ResourceIcon = ResourceHelper.GetResourceVmIconKey(r);
                        break;
                    }

                    item.ResourceIcon = ResourceHelper.GetResourceVmIconKey(r);
                }

                // After the insert the text starts with "Native ", so a row is prefixed only once.
                if (item.EventDescription.StartsWith("Camera Analytics - "))
                {
                    item.EventDescription = item.EventDescription.Insert(0, "Native ");
                }
            }
        });
    }
}

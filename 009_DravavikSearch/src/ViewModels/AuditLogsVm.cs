/*
 * Drives an audit-log search screen. It builds filter lists of systems, users and five fixed
 * categories, sends paged audit-log queries through the search provider, and turns each returned
 * batch into a time-ordered list that carries each entry's nesting depth. Any change to the dates,
 * the search text or a filter selection goes through ResetParams. ResetParams sets paging back to
 * page 1, queues a clear of the shown rows on the dispatcher and pushes a request into a subject.
 * After login, that subject is sampled every 500 ms, so a burst of changes leads to a single
 * fetch. Exports write only the rows loaded so far, to HTML or to an Excel workbook with one sheet
 * per user.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ClosedXML.Excel;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;
using Dravavik.Common.Extensions;

namespace Dravavik.Search.ViewModels;

internal class AuditLogsVm : SearchVm
{
    /// <summary>
    /// Subscription to the sampled request stream. It is created in LoadData after login and
    /// disposed and cleared by Logout. While it is non-null, ResetParams and ExecuteNextPageCommand
    /// show the spinner before requesting a fetch.
    /// </summary>
    private IDisposable? _disposable;
    /// <summary>
    /// Set by OnNavigatedTo when navigation parameters preset the filters. Load reads it and clears
    /// it, so the preset triggers exactly one fetch.
    /// </summary>
    private bool _reloadRequest;
    /// <summary>
    /// Nesting level used while GetChildren recurses. It starts at 1 for roots, goes up before each
    /// descent and down after it, so it is back to 1 after every root.
    /// </summary>
    private int _depth = 1;
    /// <summary>
    /// One-based number of the next page to request. FetchAuditLogs post-increments it, and it
    /// steps back when a page comes back empty.
    /// </summary>
    private int _pageId = 1;
    private readonly int _batchSize = 25;
    private readonly DateRangeQueryVm _dateRangeQueryVm = new();
    private IDisposable? _subscription;
    private readonly DialogVm _dialogVm;
    private readonly IDialogService _dialogService;
    private readonly ISearchProvider _searchProvider;
    private readonly IFileService _fileService;
    /// <summary>
    /// Every fetch request passes through this subject. Its values carry no data; only the fact
    /// that something was pushed matters.
    /// </summary>
    private readonly Subject<object?> _searchRequestStream = new();
    private ObservableCollection<AuditLogContent> _auditLogContents = new();
    private AuditLogComparer _auditLogComparer = new();
    /// <summary>
    /// Used both to list audit clients and as the device type and subtype of every query.
    /// </summary>
    private const string DeviceType = "Desktop";
    private string? _userNameText;
    private string? _categoryText;
    private string? _systemNameText;
    private string? _help;
    private DateTime _from;
    private DateTime _to;
    private string? _searchText;
    private string? _systemFilterText;
    private string? _userFilterText;
    private string? _filterText;
    /// <summary>
    /// Not readonly because ConfigureCategories replaces the whole list, and its items, each time
    /// the locale changes.
    /// </summary>
    private List<FilterItem<object>> _categoryList = new();

    private readonly List<FilterItem<AuditClient>> _systemList = new();
    private readonly List<FilterItem<AuditUser>> _userList = new();
    private ICollectionView? _categoryCollectionView;
    private ICollectionView? _systemCollectionView;
    private ICollectionView? _userCollectionView;

    private DelegateCommand<string>? _exportCommand;
    private DelegateCommand? _nextPageCommand;
    private DelegateCommand? _resetCommand;
    private DelegateCommand? _cancelCommand;
    private DelegateCommand? _okCommand;
    private DelegateCommand? _showRangeDialog;
    /// <summary>
    /// True while ExecuteResetCommand clears user selections. ConfigureUsers waits on it before
    /// appending users.
    /// </summary>
    private bool _userListUpdateInProgress;

    public AuditLogsVm(IDialogService dialogService, ISearchProvider searchProvider,
        IFileService fileService)
    {
        _searchProvider = searchProvider;
        _dialogService = dialogService;
        _fileService = fileService;

        // Registers the three log keys that LogClick and the two exporters use later.
        _auditLogger.Register("Search_AuditLog");
        _auditLogger.Register("Search_AuditLog_HTMLExport");
        _auditLogger.Register("Search_AuditLog_ExcelExport");

        SearchType = SearchTypes.AuditLog;

        // The dialog shows _dateRangeQueryVm. Reading CancelCommand and DialogOkCommand here
        // creates both lazy commands during construction.
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 747,
            Height = 639,
            Content = _dateRangeQueryVm,
            ShowHeader = true,
            Header = Dravavik.Common.UI.Constants.ResourceKeys.SetSearchRange,
            CancelCommand = CancelCommand,
            OkCommand = DialogOkCommand
        };
        // Starting valid range for the date dialog: five years before to five years after today.
        _dateRangeQueryVm.ValidFrom = DateTime.Today.AddYears(-5);
        _dateRangeQueryVm.ValidTo = DateTime.Today.AddYears(5);
        Help = "Entering any word in search line will perform a text search in the audit logs." +
               Environment.NewLine +
               "Search can be filtered by date and time, user and PC";
        UserNameText = _localeService.GetLocaleString(Helpers.ResourceKeys.UserName);
        CategoryText = _localeService.GetLocaleString(Helpers.ResourceKeys.Category);
        SystemNameText = _localeService.GetLocaleString(Helpers.ResourceKeys.SystemName);
        ConfigureCategories();
        LoadData();
        SubscribeLocaleChange();
        // On a locale change, rebuilds the categories with localized text. It then recomputes each
        // of the three labels, showing either "N selected" or the plain field name.
        _localeService.NotificationChannel.Subscribe(_ =>
        {
            ConfigureCategories();
            var labelTxt = "{0} " + _localeService.GetLocaleString(Helpers.ResourceKeys.Selected);
            var count = _systemList.Count(ob => ob.IsSelected);
            SystemNameText = count > 0
                ? string.Format(labelTxt, count)
                : _localeService.GetLocaleString(Helpers.ResourceKeys.SystemName);
            count = _userList.Count(ob => ob.IsSelected);
            UserNameText = count > 0
                ? string.Format(labelTxt, count)
                : _localeService.GetLocaleString(Helpers.ResourceKeys.UserName);
            count = _categoryList.Count(ob => ob.IsSelected);
            CategoryText = count > 0
                ? string.Format(labelTxt, count)
                : _localeService.GetLocaleString(Helpers.ResourceKeys.Category);
        });

        Context = "AuditLogsVm";
        // The pushed value is ignored; ValidateAuthZ reads the current flags from the
        // authorization service.
        GetAuthZStream().Subscribe(ValidateAuthZ);
    }

    public ObservableCollection<AuditLogContent> AuditLogContents
    {
        get => _auditLogContents;
        set => SetProperty(ref _auditLogContents, value);
    }

    public string? UserNameText
    {
        get => _userNameText;
        set => SetProperty(ref _userNameText, value);
    }

    public string? CategoryText
    {
        get => _categoryText;
        set => SetProperty(ref _categoryText, value);
    }

    public string? SystemNameText
    {
        get => _systemNameText;
        set => SetProperty(ref _systemNameText, value);
    }

    public string? Help
    {
        get => _help;
        set => SetProperty(ref _help, value);
    }

    /// <summary>
    /// Order matters: the dialog model gets the value first so its blackout range is computed from
    /// it. ResetParams then restarts the search from page 1.
    /// </summary>
    public DateTime From
    {
        get => _from;
        set
        {
            _dateRangeQueryVm.SetFrom(value);
            SetProperty(ref _from, value);
            _dateRangeQueryVm.SetFromBlackoutRange();
            ResetParams();
        }
    }

    public DateTime To
    {
        get => _to;
        set
        {
            _dateRangeQueryVm.SetTo(value);
            SetProperty(ref _to, value);
            _dateRangeQueryVm.SetToBlackoutRange();
            ResetParams();
        }
    }

    /// <summary>
    /// Every change, even one keystroke, restarts paging. The 500 ms sampling of the request stream
    /// limits how many fetches this causes.
    /// </summary>
    public string? SearchText
    {
        get => _searchText;
        set
        {
            SetProperty(ref _searchText, value);
            ResetParams();
        }
    }

    public AuditLogComparer AuditLogComparer
    {
        get => _auditLogComparer;
        set => SetProperty(ref _auditLogComparer, value);
    }

    /// <summary>
    /// Matches a trimmed, case-insensitive substring, so "pc" matches "PC-01" and "lab-pc". The new
    /// view holds the same FilterItem instances, so a toggle in the filtered view still reaches
    /// F_PropertyChanged. Blank text shows the full list.
    /// </summary>
    public string? SystemFilterText
    {
        get => _systemFilterText;
        set
        {
            SetProperty(ref _systemFilterText, value);
            var filterItems = string.IsNullOrWhiteSpace(SystemFilterText)
                ? _systemList
                : _systemList.Where(v =>
                        v.DisplayText?.Contains(SystemFilterText.Trim(), StringComparison.OrdinalIgnoreCase) ?? false)
                    .ToList();
            SystemCollectionView = CollectionViewSource.GetDefaultView(filterItems);
        }
    }

    /// <summary>
    /// Same filtering as SystemFilterText, except the view is built over a lazy Where sequence
    /// instead of a copied list.
    /// </summary>
    public string? UserFilterText
    {
        get => _userFilterText;
        set
        {
            SetProperty(ref _userFilterText, value);
            IEnumerable<FilterItem<AuditUser>> filterItems = !string.IsNullOrWhiteSpace(UserFilterText)
                ? _userList.Where(v => v.DisplayText.Contains(UserFilterText.Trim(), StringComparison.OrdinalIgnoreCase))
                : _userList;
            UserCollectionView = CollectionViewSource.GetDefaultView(filterItems);
        }
    }

    /// <summary>
    /// Filters the category list by trimmed, case-insensitive substring of the display text. Blank
    /// text restores the full list.
    /// </summary>
    public string? FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);
            var filterItems = string.IsNullOrWhiteSpace(FilterText)
                ? _categoryList
                : _categoryList.Where(v => v.DisplayText.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase))
                    .ToList();
            CategoryCollectionView = CollectionViewSource.GetDefaultView(filterItems);
        }
    }

    public ICollectionView? CategoryCollectionView
    {
        get => _categoryCollectionView;
        set => SetProperty(ref _categoryCollectionView, value);
    }

    public ICollectionView? SystemCollectionView
    {
        get => _systemCollectionView;
        set => SetProperty(ref _systemCollectionView, value);
    }

    public ICollectionView? UserCollectionView
    {
        get => _userCollectionView;
        set => SetProperty(ref _userCollectionView, value);
    }

    public DelegateCommand<string> ExportCommand => _exportCommand ??= new DelegateCommand<string>(ExecuteExportCommand);
    public DelegateCommand NextPageCommand => _nextPageCommand ??= new DelegateCommand(ExecuteNextPageCommand);
    public DelegateCommand ResetCommand => _resetCommand ??= new DelegateCommand(ExecuteResetCommand);
    public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);
    /// <summary>
    /// OK is enabled only while CanSaveDateTime holds for the dialog's range.
    /// </summary>
    public DelegateCommand DialogOkCommand => _okCommand ??= new DelegateCommand(ExecuteOkCommand, CanSaveDateTime);
    public DelegateCommand ShowRangeDialog => _showRangeDialog ??= new DelegateCommand(ExecuteShowRangeDialog);

    /// <summary>
    /// Fetches only when OnNavigatedTo has preset filters. A plain navigation keeps the rows
    /// already shown.
    /// </summary>
    public override void Load(Prism.Navigation.Regions.NavigationContext navigationContext)
    {
        if (_reloadRequest)
        {
            _reloadRequest = false;
            _searchRequestStream.OnNext(null);
        }
    }

    /// <summary>
    /// Expects activityDate as "dd-MM-yyyy"; ParseExact throws on any other shape. A day D gives
    /// From = D 00:00:00 and To = D 23:59:59. The activity type is matched to a category key
    /// ignoring case, and an unknown type leaves no category selected.
    /// </summary>
    public override void OnNavigatedTo(Prism.Navigation.Regions.NavigationContext navigationContext)
    {
        var activityType = navigationContext?.Parameters["activityType"];
        var activityDate = navigationContext?.Parameters["activityDate"];
        if (activityType != null && activityDate != null &&
            !string.IsNullOrWhiteSpace(activityDate.ToString()))
        {
            // Clears earlier filters first so the preset is applied to a clean state.
            Reset();
            From = DateTime.ParseExact(activityDate.ToString()!, "dd-MM-yyyy", CultureInfo.InvariantCulture);
            To = From.AddDays(1).Subtract(TimeSpan.FromSeconds(1));

            var selectedItem = _categoryList.FirstOrDefault(v => v.Key.EqualsIgnoreCase(activityType.ToString()!));
            if (selectedItem != null)
            {
                // Raises PropertyChanged, which updates the category label and calls ResetParams.
                selectedItem.IsSelected = true;
            }

            _reloadRequest = true;
        }

        base.OnNavigatedTo(navigationContext);
    }

    private void ValidateAuthZ(bool state)
    {
        IsVisible = _authZService.AllowAuditLogs;
        IsLicensed = _authZService.LicAllowAuditLogs;
    }

    /// <summary>
    /// Clears this screen's filters and rows before the base reset runs.
    /// </summary>
    public override void Reset()
    {
        ExecuteResetCommand();
        base.Reset();
    }

// Log click
    public override async void LogClick()
    {
        try
        {
            await _auditLogger.Log("Search_AuditLog", "Audit_Log", "Click",
                "Clicked to: audit_logs");
        }
        catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
        {
            //ignore
        }
    }

    /// <summary>
    /// Runs on the thread pool and reacts to each login status value. On true, it loads systems and
    /// users concurrently, resets the filters on the UI thread, starts the sampled fetch pipeline
    /// and fires the first request. Exceptions in this chain are swallowed, so a failed load leaves
    /// the screen empty.
    /// </summary>
    private void LoadData()
    {
        Task.Run(() =>
        {
            ShowProgressSpinner();
            _subscription = _authService.LoginStatusStream.Subscribe(async v =>
            {
                try
                {
                    if (v)
                    {
                        ShowProgressSpinner();
                        //Load filter lists
                        Task[] loadDataTasks =
                        [
                            ConfigureSystems(), ConfigureUsers()
                        ];
                        await Task.WhenAll(loadDataTasks);

                        // ExecuteResetCommand touches the bound collection and views, so it is
                        // marshalled to the dispatcher. It runs before _disposable is set, so the
                        // requests it pushes reach no sampled subscriber and are dropped.
                        if (Application.Current?.Dispatcher != null)
                            await Application.Current.Dispatcher.InvokeAsync(ExecuteResetCommand);

                        // Sample forwards at most one request per 500 ms window, and only if one
                        // arrived in that window. Failures of a fetch are swallowed so the
                        // subscription stays alive.
                        _disposable = _searchRequestStream.Sample(TimeSpan.FromMilliseconds(500)).Subscribe(async _ =>
                        {
                            try
                            {
                                await FetchAuditLogs();
                            }
                            catch (Exception)
                            {
                                //ignore
                            }
                        });

                        // Explicit first request, since the ones pushed during the reset above
                        // were dropped.
                        _searchRequestStream.OnNext(null);

                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            });
        });
    }

    /// <summary>
    /// Builds one page query from the current filters and sends it. An empty selection sends null
    /// for that field. The offset is 1 + (page - 1) * 25, so pages 1, 2 and 3 start at 1, 26 and
    /// 51.
    /// </summary>
    private async Task FetchAuditLogs()
    {
        try
        {
            var q = new AuditLogSearchQuery
            {
                FromDate = From.ToString(@"yyyy-MM-dd HH\:mm\:ss"),
                ToDate = To.ToString(@"yyyy-MM-dd HH\:mm\:ss"),
                MachineName = GetSelectedContent(_systemList),
                UserId = GetSelectedContent(_userList),
                SearchText = SearchText,
                NextRequiredSessionCount = _batchSize,
                SessionFromGroupID = 1 + ((_pageId++ - 1) * _batchSize),
                AuditDeviceType = DeviceType,
                AuditDeviceSubType = DeviceType,
                AuditlogEntryType = GetSelectedContent(_categoryList),
                IsDashboardCalenderAuditLogs = false
            };
            var logs = await _searchProvider.GetAuditLogs(q);

            // On a null result the page counter stays advanced. On an empty batch it steps back,
            // so the next request asks for the same offset again.
            if (logs?.Result == null)
            {
                HideProgressSpinner();
            }
            else if (logs.Result.Length == 0)
            {
                _pageId--;
                HideProgressSpinner();
            }
            else
            {
                ProcessResult(logs.Result);
            }
        }
        catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
        {
            //ignore
        }
    }

    /// <summary>
    /// Drops both server-loaded filter lists and stops the fetch pipeline. The login subscription
    /// stays, so the next login loads everything again.
    /// </summary>
    public override void Logout()
    {
        _userList.Clear();
        _systemList.Clear();
        _disposable?.Dispose();
        _disposable = null;
    }

    public override void Dispose()
    {
        base.Dispose();
        Logout();
        _disposable?.Dispose();
        // Also ends the login-status subscription that LoadData created.
        _subscription?.Dispose();
    }

    /// <summary>
    /// Joins the keys of the selected items with commas, so selected keys "A" and "C" give "A,C".
    /// Returns null when nothing is selected.
    /// </summary>
    private string? GetSelectedContent<T>(List<FilterItem<T>> filterItems)
    {
        return filterItems.Any(v => v.IsSelected) ? string.Join(",", filterItems.Where(v => v.IsSelected).Select(v => v.Key)) : null;
    }

    /// <summary>
    /// Builds parent/child trees only within one batch. A repeated ID keeps the last entry, and an
    /// entry whose parent is not in the batch becomes a root. Each root is followed by its
    /// descendants from GetChildren. The whole list is then stably sorted by ActionDateTime, and
    /// Hierarchy still carries each entry's depth for indentation.
    /// </summary>
    private void ProcessResult(AuditLogContent[] auditLogContents)
    {
        var roots = new List<string>();
        Dictionary<string, Tree> dict = new();
        auditLogContents.ToList().ForEach(v =>
        {
            if (dict.ContainsKey(v.ID))
            {
                dict[v.ID] = new Tree(v);
            }
            else
            {
                dict.Add(v.ID, new Tree(v));
            }
        });

        foreach (var (key, value) in dict)
        {
            if (!string.IsNullOrWhiteSpace(value.Self.ParentID))
            {
                if (dict.TryGetValue(value.Self.ParentID, out var parent))
                {
                    parent.Children.Add(value);
                }
                else
                {
                    roots.Add(key);
                }
            }
            else
            {
                roots.Add(key);
            }
        }

        List<AuditLogContent> finalList = new();
        roots.ForEach(v =>
        {
            var root = dict[v];
            List<AuditLogContent> localList = new() { root.Self };
            localList.AddRange(GetChildren(root));
            finalList.AddRange(localList);
        });
        finalList = finalList.OrderBy(v => v.ActionDateTime).ToList();

        // Appends rather than replaces, so pages accumulate until ResetParams clears them. Runs on
        // the UI thread because the collection is bound.
        Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            AuditLogContents.AddRange(finalList);
            HideProgressSpinner();
        }, DispatcherPriority.Render);
    }

    /// <summary>
    /// Sets the node's Hierarchy from the shared _depth, then collects each child followed by its
    /// own descendants. For root R, child C and grandchild G this gives depths 1, 2 and 3. Each
    /// level's combined list is sorted by ActionDateTime. A leaf only gets its depth and returns an
    /// empty list.
    /// </summary>
    private List<AuditLogContent> GetChildren(Tree node)
    {
        node.Self.Hierarchy = _depth;
        if (node.Children.Count == 0)
            return new List<AuditLogContent>();

        _depth++;
        var children = node.Children.SelectMany(v =>
        {
            List<AuditLogContent> lo = new() { v.Self };
            lo.AddRange(GetChildren(v));
            return lo;
        }).OrderBy(v => v.ActionDateTime).ToList();
        _depth--;
        return children;
    }

    /// <summary>
    /// The client name is both display text and key, so the query's MachineName carries names. A
    /// null result leaves the list empty but still sets the view. Each item is wired to
    /// F_PropertyChanged so that a toggle updates the label and restarts the search.
    /// </summary>
    private async Task ConfigureSystems()
    {
        try
        {
            var systems = await _searchProvider.GetAuditClients(DeviceType);
            if (systems != null)
                _systemList.AddRange(systems.Select(v =>
                {
                    FilterItem<AuditClient> filterItem = new()
                    {
                        DisplayText = v.Name,
                        Item = v,
                        Key = v.Name
                    };
                    filterItem.PropertyChanged += F_PropertyChanged;
                    return filterItem;
                }).ToList());
            SystemCollectionView = CollectionViewSource.GetDefaultView(_systemList);
        }
        catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
        {
            //ignore
        }
    }

    /// <summary>
    /// Completes when the cached user stream first delivers a non-empty set. Null or empty values
    /// are ignored, so the await lasts until real users arrive. Display text is the user name, and
    /// the key, sent as UserId, is the user id.
    /// </summary>
    private async Task ConfigureUsers()
    {
        var tcs = new TaskCompletionSource();
        IDisposable? subs = null;
        subs = _searchProvider.CachedAuditUsers.Subscribe(async users =>
        {
            try
            {
                // Guards against values that arrive after completion. This matters because subs is
                // still null if the stream emits during Subscribe, and then the Dispose below does
                // nothing.
                if (tcs.Task.IsCompleted)
                    return;

                if (users is not null && users.Any())
                {
                    // Waits in 300 ms steps while ExecuteResetCommand is clearing user selections,
                    // so the list is not appended in the middle of that loop.
                    while (_userListUpdateInProgress)
                    {
                        await Task.Delay(300);
                    }

                    _userList.AddRange(users.Select(v =>
                    {
                        FilterItem<AuditUser> filterItem = new()
                        {
                            DisplayText = v.UserName,
                            Item = v,
                            Key = v.UserId
                        };
                        filterItem.PropertyChanged += F_PropertyChanged;
                        return filterItem;
                    }));
                    UserCollectionView = CollectionViewSource.GetDefaultView(_userList);
                    subs?.Dispose();
                    tcs.SetResult();
                }
            }
            catch (Exception)
            {
                //ignore
            }
        });
        await tcs.Task;
    }

    /// <summary>
    /// Five fixed categories. Their keys are the fixed tokens sent as AuditlogEntryType and matched
    /// by OnNavigatedTo; only the display text is localized. Each call creates new items, so
    /// earlier selections are not carried over.
    /// </summary>
    private void ConfigureCategories()
    {
        _categoryList = new List<FilterItem<object>>();
        FilterItem<object> item = new()
        {
            DisplayText = _localeService.GetLocaleString("audit-log-search-warning1"),
            Key = "Monitoring"
        };
        item.PropertyChanged += F_PropertyChanged;
        _categoryList.Add(item);
        item = new FilterItem<object>
        {
            DisplayText = _localeService.GetLocaleString("audit-log-search-warning2"),
            Key = "Search"
        };
        item.PropertyChanged += F_PropertyChanged;
        _categoryList.Add(item);
        item = new FilterItem<object>
        {
            DisplayText = _localeService.GetLocaleString("audit-log-search-warning3"),
            Key = "Configuration"
        };
        item.PropertyChanged += F_PropertyChanged;
        _categoryList.Add(item);
        item = new FilterItem<object>
        {
            DisplayText = _localeService.GetLocaleString("audit-log-search-warning4"),
            Key = "Dashboard"
        };
        item.PropertyChanged += F_PropertyChanged;
        _categoryList.Add(item);
        item = new FilterItem<object>
        {
            DisplayText = _localeService.GetLocaleString("audit-log-search-warning5"),
            Key = "Alarm"
        };
        item.PropertyChanged += F_PropertyChanged;
        _categoryList.Add(item);
        CategoryCollectionView = CollectionViewSource.GetDefaultView(_categoryList);
    }

    /// <summary>
    /// Shared handler for every filter item. It recounts the selections in all three lists, builds
    /// labels such as "3 " followed by the localized word for selected, and restarts the search. A
    /// reset that changes many items calls it once per item, and the sampling folds those calls
    /// into one fetch.
    /// </summary>
    private void F_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == @"IsSelected")
        {
            var labelTxt = "{0} " + _localeService.GetLocaleString(Helpers.ResourceKeys.Selected);
            var count = _systemList.Count(ob => ob.IsSelected);
            SystemNameText = count > 0
                ? string.Format(labelTxt, count)
                : _localeService.GetLocaleString(Helpers.ResourceKeys.SystemName);
            count = _userList.Count(ob => ob.IsSelected);
            UserNameText = count > 0
                ? string.Format(labelTxt, count)
                : _localeService.GetLocaleString(Helpers.ResourceKeys.UserName);
            count = _categoryList.Count(ob => ob.IsSelected);
            CategoryText = count > 0
                ? string.Format(labelTxt, count)
                : _localeService.GetLocaleString(Helpers.ResourceKeys.Category);
            ResetParams();
        }
    }

    public override void Initialize()
    {
        Header = Helpers.ResourceKeys.AuditLogsSearch;
        IconKey = IconKeys.AuditLogsSearch;
        // Order value 6, together with the header and icon keys read by the hosting screen.
        Order = 6;
    }

    /// <summary>
    /// Restarts paging. The spinner shows only once the fetch pipeline exists. The clear is queued
    /// on the dispatcher because callers may be on any thread.
    /// </summary>
    private void ResetParams()
    {
        if (_disposable != null)
        {
            ShowProgressSpinner();
        }

        _pageId = 1;
        Application.Current?.Dispatcher?.BeginInvoke(() => { AuditLogContents.Clear(); }, DispatcherPriority.Normal);
        _searchRequestStream.OnNext(null);
    }

    #region Export commands

    /// <summary>
    /// The exporters are async void, so they return here at their first await, after the file is
    /// saved. The spinner is then hidden while the audit log write may still be pending. A type
    /// matching neither name exports nothing.
    /// </summary>
    private void ExecuteExportCommand(string type)
    {
        try
        {
            ShowProgressSpinner();
            switch (type)
            {
                case nameof(DownloadType.Html):
                    ExportHtml();
                    break;
                case nameof(DownloadType.Excel):
                    ExportExcel();
                    break;
            }
        }
        catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
        {
            //ignore
        }
        finally
        {
            HideProgressSpinner();
        }
    }

    /// <summary>
    /// Uses only the rows loaded so far, not every match on the server. Text cells are
    /// HTML-encoded. The file name carries the local time in yyyy.MM.dd_HH.mm form.
    /// </summary>
    private async void ExportHtml()
    {
        try
        {
            string htmlDoc = @"<html><head></head> <body> <table border=""1"" width=""100%"" > <thead>  <tr> {0} </tr></thead> <tbody> {1} </tbody> </table> </html>";

            string headerFormat = " <th style=\"text-align:left; \">{0}</th> ";
            StringBuilder header = new();

            header.Append(string.Format(headerFormat, "DATE"));
            header.Append(string.Format(headerFormat, "User"));
            header.Append(string.Format(headerFormat, "Device name"));
            header.Append(string.Format(headerFormat, "ACTION"));

            StringBuilder body = new();
            foreach (var auditLogContent in AuditLogContents)
            {
                AppendHtmlBodyRow(auditLogContent, body);
            }

            string htmlResult = string.Format(htmlDoc, header, body);

            FileDetails fileDetails = new()
            {
                Name = $"audit_log.{DateTime.Now:yyyy.MM.dd_HH.mm}.html",
                Content = htmlResult
            };

            _fileService.Save(fileDetails);
            await _auditLogger.Log("Search_AuditLog_HTMLExport", "HTML_Export", "Report",
                "Logs html exported");
        }
        catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
        {
            //ignore
        }
    }

    private void AppendHtmlBodyRow(AuditLogContent auditLogContent, StringBuilder builder)
    {
        StringBuilder sb = new();
        sb.Append($"<td>{auditLogContent.ActionDateTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture)}</td>");
        sb.Append($"<td>{System.Net.WebUtility.HtmlEncode(auditLogContent.UserName)}</td>");
        sb.Append($"<td>{System.Net.WebUtility.HtmlEncode(auditLogContent.ClientName)}</td>");
        // Indents 30 px for each level below a root, so depth 3 gives 60 px and roots get 0.
        sb.Append($"<td style=\"padding-left:{30 * (auditLogContent.Hierarchy - 1)}px; \">{System.Net.WebUtility.HtmlEncode(auditLogContent.UserAction)}</td>");
        builder.Append($"<tr> {sb} </tr>");

    }

    /// <summary>
    /// Writes an "All" sheet first, then one sheet per user. Users are grouped case-insensitively
    /// by their uppercased name, sheets are ordered by that name, and each sheet's rows are sorted
    /// by time. The workbook is disposed after SaveWorkbook through the using declaration.
    /// </summary>
    private async void ExportExcel()
    {
        try
        {
            using var workbook = new XLWorkbook();
            var all = workbook.Worksheets.Add("All");
            AddExcelHeader(all);
            // The used range is only the header row at this point, since content is added after.
            all.RangeUsed().SetAutoFilter(true);
            AddExcelContent(all, AuditLogContents);

            var flattend = AuditLogContents.GroupBy(a => a.UserName.ToUpperInvariant())
                .Select(group => new
                {
                    SheetName = group.Key,
                    Data = group.OrderBy(x => x.ActionDateTime)
                }).OrderBy(group => group.Data.First().UserName.ToUpperInvariant());
            foreach (var sheet in flattend)
            {
                var worksheet = workbook.Worksheets.Add(GetSheetName(workbook, sheet.SheetName));
                AddExcelHeader(worksheet);
                worksheet.RangeUsed().SetAutoFilter(true);
                AddExcelContent(worksheet, sheet.Data.ToList());
            }

            FileDetails fileDetails = new()
            {
                Name = $"audit_log.{DateTime.Now:yyyy.MM.dd_HH.mm}.xlsx",
            };

            _fileService.SaveWorkbook(fileDetails, workbook);
            await _auditLogger.Log("Search_AuditLog_ExcelExport", "EXCEL_Export", "Report", "Logs excel exported");
        }
        catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
        {
            //ignore
        }
    }

    /// <summary>
    /// Keeps sheet names within Excel's rules: each of : \ / ? * [ ] becomes '_', outer apostrophes
    /// are trimmed, an empty result becomes "_", and the name is cut to 31 characters. A
    /// case-insensitive clash gets " (1)", " (2)" and so on, with the base shortened so the total
    /// stays within 31. For example, user "all" becomes "ALL", which clashes with "All" and ends as
    /// "ALL (1)".
    /// </summary>
    private static string GetSheetName(XLWorkbook workbook, string name)
    {
        var baseName = new string(name.Select(c => ":\\/?*[]".Contains(c) ? '_' : c).ToArray()).Trim('\'');
        if (baseName.Length == 0)
            baseName = "_";
        if (baseName.Length > 31)
            baseName = baseName[..31].TrimEnd('\'');
        var sheetName = baseName;
        for (var i = 1; workbook.Worksheets.Any(w => w.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase)); i++)
        {
            var suffix = $" ({i})";
            sheetName = baseName[..Math.Min(baseName.Length, 31 - suffix.Length)] + suffix;
        }
        return sheetName;
    }

    private static void AddExcelHeader(IXLWorksheet worksheet)
    {
        worksheet.Cell("A1").Value = "DATE";
        worksheet.Cell("B1").Value = "User";
        worksheet.Cell("C1").Value = "Device name";
        worksheet.Cell("D1").Value = "ACTION";
    }

    /// <summary>
    /// Writes rows from row 2 down, under the header. The date is stored as text in the M/dd/yyyy
    /// h:m:ss tt form, not as an Excel date. The action is left-padded with 30 spaces per level
    /// below a root, so "Open" at depth 2 becomes 30 spaces followed by "Open".
    /// </summary>
    private static void AddExcelContent(IXLWorksheet worksheet, IList<AuditLogContent> auditLogContents)
    {
        for (var index = 0; index < auditLogContents.Count; index++)
        {
            var auditLogContent = auditLogContents[index];
            worksheet.Cell($"A{2 + index}").Value = auditLogContent.ActionDateTime.ToString("M/dd/yyyy h:m:ss tt", CultureInfo.InvariantCulture);
            worksheet.Cell($"B{2 + index}").Value = auditLogContent.UserName;
            worksheet.Cell($"C{2 + index}").Value = auditLogContent.ClientName;
            int totalHierarchySpace = 30 * (auditLogContent.Hierarchy - 1);
            int totalChars = totalHierarchySpace + auditLogContent.UserAction.Length;
            worksheet.Cell($"D{2 + index}").Value = auditLogContent.UserAction.PadLeft(totalChars);
        }
    }
    #endregion

    #region Commands
    private void ExecuteNextPageCommand()
    {
        //Don't allow next page if last batch did not have any data
        var lastItem = AuditLogContents.LastOrDefault();
        // Also stops once the last loaded row is marked as final data. The page counter is not
        // reset, so the fetch continues from the next offset.
        if (lastItem is null or { IsFinalData: true })
        {
            return;
        }
        //Do not show next page load if we are the root, initial or reseting
        if (_disposable != null)
        {
            ShowProgressSpinner();
        }
        _searchRequestStream.OnNext(null);
    }

    /// <summary>
    /// Clears every selection. Each setter below calls ResetParams, and the sampling folds the
    /// resulting burst of requests into one fetch. The range becomes today's midnight to now. The
    /// full views are put back, but the filter texts keep their values. Must run on the UI thread
    /// because it clears the bound collection directly.
    /// </summary>
    private void ExecuteResetCommand()
    {
        _pageId = 1;
        _systemList.ForEach(v =>v.IsSelected = false);
        _userListUpdateInProgress = true;
        _userList.ForEach(v => v.IsSelected = false);
        _userListUpdateInProgress = false;
        _categoryList.ForEach(v => v.IsSelected = false);
        From = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
        To = DateTime.Now;
        SearchText = string.Empty;
        AuditLogContents.Clear();

        CategoryCollectionView = CollectionViewSource.GetDefaultView(_categoryList);
        UserCollectionView = CollectionViewSource.GetDefaultView(_userList);
        SystemCollectionView = CollectionViewSource.GetDefaultView(_systemList);
    }

    /// <summary>
    /// Rolls the dialog model back to the committed range and drops its blackout list, so edits
    /// made in the dialog are discarded.
    /// </summary>
    private void ExecuteCancelCommand()
    {
        _dialogService.HideDialog(_dialogVm);
        _dateRangeQueryVm.BlackoutRangeList = null;
        _dateRangeQueryVm.SetFrom(From);
        _dateRangeQueryVm.SetTo(To);
    }

    private void ExecuteShowRangeDialog()
    {
        // Resets the range limit before showing the dialog.
        _dateRangeQueryVm.ResetRangeLimit();
        _dialogService.ShowDialog(_dialogVm);
    }

    /// <summary>
    /// Copies the dialog range into From and To. Each setter writes the value back into the dialog
    /// model and restarts the search.
    /// </summary>
    private void ExecuteOkCommand()
    {
        _dialogService.HideDialog(_dialogVm);
        From = _dateRangeQueryVm.From;
        To = _dateRangeQueryVm.To;
    }

    private bool CanSaveDateTime()
    {
        // An equal start and end counts as valid.
        return _dateRangeQueryVm.To >= _dateRangeQueryVm.From;
    }
    #endregion
}

/*
 * Backs a thumbnail search screen. A query is built from the search control, a history entry, a
 * layout change, a drill-down between two tiles or a start/end tile pick, and each path ends in
 * ExecuteSearch. ExecuteSearch replaces the shared cancellation source, subscribes to the
 * provider's result stream on the UI dispatcher, builds the tile grid from the first non-empty
 * batch and appends later batches. When the stream completes, it either records history or shows a
 * no-result view. From, To and MaskOn are forwarded to the current results view model, and
 * ExecuteBackCommand cancels the search and tears the results down.
 */
using Prism.Commands;
using Prism.Navigation.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;
using System;
using System.Threading;
using System.Xml;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Dravavik.Common.Extensions;
using Dravavik.Common.Helpers;
using Action = System.Action;

namespace Dravavik.Search.ViewModels;

public class ThumbnailSearchVm : SearchVm
{
    private readonly DialogVm _dialogVm;
    private readonly IDialogService _dialogService;
    private readonly ISearchProvider _searchProvider;
    private readonly IUserSettingsService _userSettingsService;
    public const string Caption4by2 = "4x2";
    public const string Caption6by3 = "6x3";
    public const string Caption8by4 = "8x4";
    public const short RequestCount8 = 8;
    public const short RequestCount18 = 18;
    public const short RequestCount32 = 32;
    public const string Error = "Error";
    /// <summary>
    /// Cancellation source of the search in flight. ExecuteSearch and ExecuteBackCommand detach it,
    /// cancel it and dispose it; the stream's completion handler clears it only while it still
    /// belongs to that search.
    /// </summary>
    private CancellationTokenSource _cts;
    private bool _isEndTime;
    /// <summary>
    /// Layout whose RequestCount sets ImageCount on new queries. It is compared by reference in
    /// CanExecuteChangeLayoutCommand, so it must be one of the ResultLayouts instances.
    /// </summary>
    private ResultLayout _currentLayout;
    private bool _showSearchQueryWindow;
    private NoResultVm _noResultVm;
    private bool _showLayoutSelectionWindow;
    private bool _showHistoryQueryList;
    private SearchResultsVm _thumbnailSearchResultsVm;
    private ObservableCollection<SearchHistory> _searchQueryHistory = [];
    /// <summary>
    /// History entry being replayed. UpdateHistory uses it to trim the history list and then clears
    /// it.
    /// </summary>
    private SearchHistory _selectedQueryHistory;
    /// <summary>
    /// Resource of the last search that produced results; CreateHistoryObject labels that search's
    /// history entry with it.
    /// </summary>
    private ResourceModel _searchHistoryResourceModel;
    private bool _showDetailedView;
    private DateTime _to;
    private DateTime _from;
    private bool _maskOn;
    public bool _allowOverrideMasking;
    private DelegateCommand _hideErrorDialogCommand;
    private DelegateCommand<string> _runHistoryQueryCommand;
    private DelegateCommand _searchCommand;
    private DelegateCommand _toggleSearchQueryWindow;
    private DelegateCommand _toggleHistoryQueryListCommand;
    private DelegateCommand _toggleMaskCommand;
    private DelegateCommand _toggleLayoutSelectionWindowCommand;
    private DelegateCommand _backCommand;
    private DelegateCommand<ResultLayout> _changeLayoutCommand;
    private DelegateCommand<ThumbnailDetailsModel> _showDetailedViewCommand;
    private DelegateCommand _backToSearchResultsScreenCommand;
    private DelegateCommand<ThumbnailDetailsModel> _startEndTimeSelectionChangedCommand;
    private DelegateCommand<ThumbnailDetailsModel> _showStartOrEndTimeCommand;
    private DelegateCommand<object> _notifyMousePositionCommand;
    private DelegateCommand<Junction> _drilldownCommand;
    public const string NoSearchResults = "No search results";

    public ThumbnailSearchVm(IResourceService resourceService, ISearchProvider searchProvider, IDialogService dialogService, IUserSettingsService userSettingsService, IResourceVmFactory resourceVmFactory)
    {
        this._auditLogger.Register("Search_Thumbnail");
        this._userSettingsService = userSettingsService;
        this._dialogService = dialogService;
        this._searchProvider = searchProvider;
        // The pushed value is ignored; ValidateAuthZ rereads every flag from the authorization
        // service each time the stream emits.
        this.GetAuthZStream().Subscribe(new Action<bool>(this.ValidateAuthZ));
        // The dialog's Ok and Cancel and its content's Ok all run HideErrorDialogCommand, so every
        // button just closes the dialog.
        var noSearchResultsVm = new NoSearchResultsVm { ErrorMessage = "No search results", OkCommand = this.HideErrorDialogCommand };
        this._dialogVm = new DialogVm()
        {
            Margin = new Thickness(10),
            Width = 500,
            Height = 200,
            ShowHeader = true,
            Header = "Error",
            CancelCommand = this.HideErrorDialogCommand,
            OkCommand = this.HideErrorDialogCommand,
            Content = noSearchResultsVm
        };
        this.SearchType = SearchTypes.Thumbnail;
        // && binds tighter than ||, so the filter keeps cameras that allow playback mode plus
        // every AVG resource whatever its playback flag.
        IObservable<List<ResourceModel>> resourceStream = resourceService.ResourceStream.Select(v => v.Where(r => r.ResourceType == ResourceType.Camera && r.AllowPlayBackMode || r.ResourceType == ResourceType.AVG).ToList());
        this.SearchControlVm = new SearchControlVm(resourceStream, dialogService, userSettingsService, resourceVmFactory)
        {
            SearchCommand = this.SearchCommand
        };
        // Searches are limited to the five years before construction time; the upper bound does
        // not move forward while the instance lives.
        this.SearchControlVm.SetRangeLimit(DateTime.Now.AddYears(-5), DateTime.Now);
        // The default 18-image layout is assigned first and then placed as the middle item of
        // ResultLayouts. Because it is the same instance, its change-layout button starts
        // disabled. ResultLayouts is still null during this assignment, and the setter's null
        // check covers that.
        this.CurrentLayout = new ResultLayout()
        {
            RequestCount = RequestCount18,
            Caption = Caption6by3,
            ChangeLayoutCommand = this.ChangeLayoutCommand
        };
        this.ResultLayouts = new List<ResultLayout>()
        {
            new ResultLayout()
            {
              RequestCount = RequestCount8,
              Caption = Caption4by2,
              ChangeLayoutCommand = this.ChangeLayoutCommand
            },
            this.CurrentLayout,
            new ResultLayout()
            {
              RequestCount = RequestCount32,
              Caption = Caption8by4,
              ChangeLayoutCommand = this.ChangeLayoutCommand
            }
        };
        // A live source exists before any search, so the first ExecuteSearch or ExecuteBackCommand
        // cancels and disposes this one.
        this._cts = new CancellationTokenSource();
        this.Context = "ThumbnailSearchVm";
    }

    /// <summary>
    /// Sets visibility, the mask-override right and the license flag from the authorization
    /// service's current answers.
    /// </summary>
    private void ValidateAuthZ(bool state)
    {
        this.IsVisible = this._authZService.AllowSearch;
        this.AllowOverrideMasking = this._authZService.AllowOverrideMasking;
        this.IsLicensed = this._authZService.LicAllowThumbnailSearch;
    }

    /// <summary>
    /// async void, so callers do not wait for the audit entry. Cancellation exceptions are
    /// swallowed, and any other exception is not caught here.
    /// </summary>
    public override async void LogClick()
    {
        try
        {
            await this._auditLogger.Log("Search_Thumbnail", "Thumbnail_Search", "Click", "Clicked to: thumbnail");
        }
        catch (TaskCanceledException ex)
        {
        }
        catch (OperationCanceledException ex)
        {
        }
    }

    /// <summary>
    /// Query of the last search that returned results, set by UpdateHistory. CreateHistoryObject
    /// and ExecuteChangeLayoutCommand copy it rather than share it.
    /// </summary>
    public ThumbnailSearchQuery SearchQuery { get; set; }

    /// <summary>
    /// True when the tile under the pointer follows the chosen start tile, so a click on it marks
    /// an end time and starts a search.
    /// </summary>
    public bool IsEndTime
    {
        get => this._isEndTime;
        set => this.SetProperty(ref this._isEndTime, value);
    }

    public ResultLayout CurrentLayout
    {
        get => this._currentLayout;
        // After the change, each layout's change command rechecks CanExecute, so the button for
        // the new current layout disables and the old one enables.
        set
        {
            this.SetProperty(ref this._currentLayout, value);
            this.ResultLayouts?.ForEach(v => v.ChangeLayoutCommand.RaiseCanExecuteChanged());
        }
    }

    public bool ShowSearchQueryWindow
    {
        get => this._showSearchQueryWindow;
        // The query window and the history list are kept mutually exclusive. Opening this one
        // closes the list, and SearchCommand is requeried because CanExecuteSearchCommand depends
        // on this flag.
        set
        {
            this.SetProperty(ref this._showSearchQueryWindow, value);
            if (value && this.ShowHistoryQueryList)
            {
                this.ShowHistoryQueryList = false;
            }

            this.SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public NoResultVm NoResultVm
    {
        get => this._noResultVm;
        set => this.SetProperty(ref this._noResultVm, value);
    }

    public bool ShowLayoutSelectionWindow
    {
        get => this._showLayoutSelectionWindow;
        set => this.SetProperty(ref this._showLayoutSelectionWindow, value);
    }

    public bool ShowHistoryQueryList
    {
        get => this._showHistoryQueryList;
        // Opening the history list closes the query window, the mirror of ShowSearchQueryWindow.
        set
        {
            this.SetProperty(ref this._showHistoryQueryList, value);
            if (value && this.ShowSearchQueryWindow)
            {
                this.ShowSearchQueryWindow = false;
            }
        }
    }

    public SearchResultsVm ThumbnailSearchResultsVm
    {
        get => this._thumbnailSearchResultsVm;
        // The layout picker shows only while results exist and the detailed view is off. Clearing
        // the results also leaves the detailed view. Setting null therefore first hides the picker
        // and then turns off ShowDetailedView.
        set
        {
            this.SetProperty(ref this._thumbnailSearchResultsVm, value);
            this.ShowLayoutSelectionWindow = ThumbnailSearchResultsVm != null && !this.ShowDetailedView;
            if (value == null)
            {
                this.ShowDetailedView = false;
            }
        }
    }

    public ObservableCollection<SearchHistory> SearchQueryHistory
    {
        get => this._searchQueryHistory;
        set => this.SetProperty(ref this._searchQueryHistory, value);
    }

    /// <summary>
    /// Masks of the selected resource, or null when no resource is set.
    /// </summary>
    public MaskData[] MaskData => this.ResourceModel?.Masks;

    public bool ShowDetailedView
    {
        get => this._showDetailedView;
        set => this.SetProperty(ref this._showDetailedView, value);
    }

    public DateTime From
    {
        get => this._from;
        // From, To and MaskOn are mirrored into the current results view model. Values set while
        // no results view model exists are copied in later by SetThumbnailSearchResults.
        set
        {
            this.SetProperty(ref this._from, value);
            if (this.ThumbnailSearchResultsVm != null)
            {
                this.ThumbnailSearchResultsVm.From = value;
            }
        }
    }

    public DateTime To
    {
        get => this._to;
        set
        {
            this.SetProperty(ref this._to, value);
            if (this.ThumbnailSearchResultsVm != null)
            {
                this.ThumbnailSearchResultsVm.To = value;
            }
        }
    }

    public bool MaskOn
    {
        get => this._maskOn;
        set
        {
            this.SetProperty(ref this._maskOn, value);
            if (this.ThumbnailSearchResultsVm != null)
            {
                this.ThumbnailSearchResultsVm.MaskOn = value;
            }
        }
    }

    public bool AllowOverrideMasking
    {
        get => this._allowOverrideMasking;
        set => this.SetProperty(ref this._allowOverrideMasking, value);
    }

    public List<ResultLayout> ResultLayouts { get; private set; }

    /// <summary>
    /// The commands below are created on first read and cached in their fields, so bindings and the
    /// dialog share one instance each. RaiseCanExecuteChanged therefore reaches every bound
    /// control.
    /// </summary>
    public DelegateCommand HideErrorDialogCommand =>
        this._hideErrorDialogCommand ?? (this._hideErrorDialogCommand = new DelegateCommand(
            new Action(this.ExecuteHideErrorDialogCommand)));

    public DelegateCommand<string> RunHistoryQueryCommand =>
        this._runHistoryQueryCommand ?? (this._runHistoryQueryCommand = new DelegateCommand<string>(
            new Action<string>(this.ExecuteHistoryQueryCommand)));
    public DelegateCommand SearchCommand =>
    this._searchCommand ?? (this._searchCommand = new DelegateCommand(
        new Action(this.ExecuteSearchCommand), new Func<bool>(this.CanExecuteSearchCommand)));

    public DelegateCommand ToggleSearchQueryWindow =>
        this._toggleSearchQueryWindow ?? (this._toggleSearchQueryWindow = new DelegateCommand(
            new Action(this.ExecuteToggleSearchQueryWindowCommand)));

    public DelegateCommand ToggleHistoryQueryListCommand =>
        this._toggleHistoryQueryListCommand ?? (this._toggleHistoryQueryListCommand = new DelegateCommand(
            new Action(this.ExecuteToggleHistoryQueryListCommand)));

    public DelegateCommand ToggleMaskCommand =>
        this._toggleMaskCommand ?? (this._toggleMaskCommand = new DelegateCommand(() => this.ExecuteToggleMaskCommand(), () => this.CanExecuteToggleMaskCommand()));

    public DelegateCommand ToggleLayoutSelectionWindowCommand => this._toggleLayoutSelectionWindowCommand ?? (this._toggleLayoutSelectionWindowCommand = new DelegateCommand(() => this.ExecuteToggleLayoutSelectionWindowCommand()));

    public DelegateCommand BackCommand =>
        this._backCommand ?? (this._backCommand = new DelegateCommand(new Action(this.ExecuteBackCommand)));

    public DelegateCommand<ResultLayout> ChangeLayoutCommand =>
        this._changeLayoutCommand ?? (this._changeLayoutCommand = new DelegateCommand<ResultLayout>(
            new Action<ResultLayout>(this.ExecuteChangeLayoutCommand), new Func<ResultLayout, bool>(this.CanExecuteChangeLayoutCommand)));

    public DelegateCommand<ThumbnailDetailsModel> ShowDetailedViewCommand =>
        this._showDetailedViewCommand ?? (this._showDetailedViewCommand = new DelegateCommand<ThumbnailDetailsModel>(
            new Action<ThumbnailDetailsModel>(this.ExecuteShowDetailedViewCommand)));

    public DelegateCommand BackToSearchResultsScreenCommand =>
        this._backToSearchResultsScreenCommand ?? (this._backToSearchResultsScreenCommand = new DelegateCommand(
            new Action(this.ExecuteBackToSearchResultsCommand)));

    public DelegateCommand<ThumbnailDetailsModel> StartEndTimeSelectionChangedCommand =>
        this._startEndTimeSelectionChangedCommand ?? (this._startEndTimeSelectionChangedCommand = new DelegateCommand<ThumbnailDetailsModel>(
            new Action<ThumbnailDetailsModel>(this.ExecuteStartEndTimeSelectionChanged)));

    public DelegateCommand<ThumbnailDetailsModel> ShowStartOrEndTimeCommand =>
        this._showStartOrEndTimeCommand ?? (this._showStartOrEndTimeCommand = new DelegateCommand<ThumbnailDetailsModel>(
            new Action<ThumbnailDetailsModel>(this.ExecuteShowStartOrEndTime)));

    public DelegateCommand<object> NotifyMousePositionCommand =>
        this._notifyMousePositionCommand ?? (this._notifyMousePositionCommand = new DelegateCommand<object>(
            new Action<object>(this.ExecuteNotifyMousePosition)));

    public DelegateCommand<Junction> DrilldownCommand =>
        this._drilldownCommand ?? (this._drilldownCommand = new DelegateCommand<Junction>(
            new Action<Junction>(this.ExecuteDrillDown)));

    /// <summary>
    /// Searches the span of one junction, the gap between two adjacent tiles, with the current
    /// layout's image count. The Timeout string is a one-minute xs:duration from XmlConvert. The
    /// results are reset before the new stream starts.
    /// </summary>
    private async void ExecuteDrillDown(Junction junction)
    {
        var query = new ThumbnailSearchQuery()
        {
            SourceId = this.ResourceModel.Id.ToString(),
            StartTime = junction.StartTime,
            EndTime = junction.EndTime,
            ImageCount = this.CurrentLayout.RequestCount,
            Timeout = XmlConvert.ToString(TimeSpan.FromMinutes(1.0))
        };
        this.ThumbnailSearchResultsVm.Reset();
        await this.ExecuteSearch(query);
    }

    /// <summary>
    /// Takes a Tuple&lt;bool, object&gt; whose second item is the hovered tile. All arrows are
    /// hidden first, then one junction on the matching tile is shown. When the flag is true its
    /// Left junction is shown, otherwise its Right. The tile is looked up by its Index in a copy of
    /// the current list.
    /// </summary>
    private void ExecuteNotifyMousePosition(object obj)
    {
        Tuple<bool, object> tuple = obj as Tuple<bool, object>;
        bool isNext = tuple.Item1;
        object parameter = tuple.Item2;
        if (parameter is ThumbnailDetailsModel baseThumbnails && this.ThumbnailSearchResultsVm != null)
        {
            List<ThumbnailDetailsModel> thumbnails = this.ThumbnailSearchResultsVm.Thumbnails.ToList<ThumbnailDetailsModel>();
            int currenIndex = baseThumbnails.Index;
            // Clearing every arrow first leaves at most one arrow visible across the grid.
            ThumbnailSearchVm.ResetThumbnailArrows(thumbnails);
            ThumbnailDetailsModel thumbnailDetailsModel = thumbnails.FirstOrDefault<ThumbnailDetailsModel>(x => x.Index == currenIndex);
            if (isNext)
            {
                if (thumbnailDetailsModel.Left == null)
                {
                    return;
                }
                thumbnailDetailsModel.Left.IsVisible = true;
            }
            else
            {
                if (thumbnailDetailsModel.Right == null)
                {
                    return;
                }
                thumbnailDetailsModel.Right.IsVisible = true;
            }
        }
    }

    /// <summary>
    /// Hides and un-hovers both junctions of every tile. The first tile has no Left junction and
    /// the last has no Right, so both are null-checked.
    /// </summary>
    private static void ResetThumbnailArrows(List<ThumbnailDetailsModel> thumbnails)
    {
        foreach (ThumbnailDetailsModel thumbnail in thumbnails)
        {
            if (thumbnail.Right != null)
            {
                thumbnail.Right.IsVisible = false;
                thumbnail.Right.IsMouseOver = false;
            }
            if (thumbnail.Left != null)
            {
                thumbnail.Left.IsVisible = false;
                thumbnail.Left.IsMouseOver = false;
            }
        }
    }

    /// <summary>
    /// Runs after a tile's start/end mark changes. Only the first tile flagged IsStartTime keeps
    /// the flag. With IsEndTime set, this searches from that start tile's time to the clicked
    /// tile's time.
    /// </summary>
    private async void ExecuteStartEndTimeSelectionChanged(ThumbnailDetailsModel thumbnailDetailsModel)
    {
        if (this.ThumbnailSearchResultsVm.Thumbnails == null)
        {
            return;
        }
        // Skip(1) keeps the earliest flagged tile in collection order and clears the rest. For
        // example, with tiles 3 and 7 flagged, only tile 3 stays a start.
        this.ThumbnailSearchResultsVm.Thumbnails.Where(v => v.IsStartTime).Skip(1).ToList().ForEach(v => v.IsStartTime = false);
        if (!this.IsEndTime)
        {
            return;
        }
        ThumbnailDetailsModel thumbnailDetailsModel1 = this.ThumbnailSearchResultsVm.Thumbnails.FirstOrDefault<ThumbnailDetailsModel>(x => x.IsStartTime);
        ThumbnailDetailsModel thumbnailDetailsModel2 = thumbnailDetailsModel;
        ThumbnailSearchQuery query = new ThumbnailSearchQuery()
        {
            SourceId = this.ResourceModel.Id.ToString(),
            StartTime = thumbnailDetailsModel1.Time,
            EndTime = thumbnailDetailsModel2.Time,
            ImageCount = this.CurrentLayout.RequestCount,
            Timeout = XmlConvert.ToString(TimeSpan.FromMinutes(1.0))
        };
        this.ThumbnailSearchResultsVm.Reset();
        await this.ExecuteSearch(query);
    }

    /// <summary>
    /// Decides whether the next pick on this tile counts as an end time. Example: start tile at
    /// index 4; hovering index 9 gives true, and hovering index 2 or 4 gives false.
    /// </summary>
    private void ExecuteShowStartOrEndTime(ThumbnailDetailsModel thumbnailDetailsModel)
    {
        if (this.ThumbnailSearchResultsVm.Thumbnails == null)
        {
            return;
        }
        ThumbnailDetailsModel startTile = this.ThumbnailSearchResultsVm.Thumbnails.FirstOrDefault<ThumbnailDetailsModel>(x => x.IsStartTime);
        if (startTile != null && startTile.Index < thumbnailDetailsModel.Index)
        {
            this.IsEndTime = true;
        }
        else
        {
            this.IsEndTime = false;
        }
    }

    public override void Initialize()
    {
        this.Header = ResourceKeys.ThumbnailSearch;
        this.IconKey = IconKeys.ThumbnailSearch;
        this.Order = 1;
    }

    /// <summary>
    /// Order: header and icon are set, playback is reactivated on any existing results, the click
    /// is logged without waiting, navigation parameters are loaded, and then the base handler runs.
    /// </summary>
    public override void OnNavigatedTo(
      NavigationContext navigationContext)
    {
        this.Initialize();
        this.ChangePlayerState(true);
        this.LogClick();
        this.Load(navigationContext);
        base.OnNavigatedTo(navigationContext);
    }

    public override void OnNavigatedFrom(
      NavigationContext navigationContext)
    {
        // Navigating to a URI equal to this search type keeps the player running and skips the
        // base handler.
        if (navigationContext?.Uri?.OriginalString == this.SearchType)
        {
            return;
        }

        this.ChangePlayerState(false);
        base.OnNavigatedFrom(navigationContext);
    }

    /// <summary>
    /// Reset and Logout both run the full back sequence. Logout also drops history, any pending
    /// replay and the stored last query.
    /// </summary>
    public override void Reset() => this.ExecuteBackCommand();

    public override void Logout()
    {
        this.ExecuteBackCommand();
        this.SearchQueryHistory.Clear();
        this._selectedQueryHistory = null;
        this.SearchQuery = null;
    }

    public override void Dispose()
    {
        // Logout runs ExecuteBackCommand, which already cancels and disposes the search source and
        // disposes and clears the results view model. The two lines after it find nulls and do
        // nothing.
        base.Dispose();
        this.Logout();
        this._cts?.Dispose();
        this._cts = null;
        this.ThumbnailSearchResultsVm?.Dispose();
    }

    public override void ChangePlayerState(bool isActivated) => this.ThumbnailSearchResultsVm?.ChangePlayerState(isActivated);

    private void ExecuteHideErrorDialogCommand() => this._dialogService.HideDialog(this._dialogVm);

    /// <summary>
    /// A resource must be selected and its time changed. While a search shows its spinner, the
    /// command is enabled only if the query window is open.
    /// </summary>
    private bool CanExecuteSearchCommand() => this.SearchControlVm.SelectedItem != null && this.SearchControlVm.IsTimeChanged && (!this.ShowSpinner || this.ShowSearchQueryWindow);

    /// <summary>
    /// Copies the selection and time range from the search control into this instance, because
    /// later layout changes and history entries read ResourceModel, From and To from here. It then
    /// clears existing results and searches with the current layout's image count.
    /// </summary>
    private async void ExecuteSearchCommand()
    {
        this.ShowSearchQueryWindow = false;
        this.ResourceModel = this.SearchControlVm.SelectedItem.ResourceModel;
        this.From = this.SearchControlVm.From;
        this.To = this.SearchControlVm.To;
        this.ResourceIconKey = this.ResourceModel.GetResourceKey();
        this.ThumbnailSearchResultsVm?.Reset();
        ThumbnailSearchQuery query = new ThumbnailSearchQuery
        {
            SourceId = this.ResourceModel.Id.ToString(),
            StartTime = this.From,
            EndTime = this.To,
            ImageCount = this.CurrentLayout.RequestCount,
            Timeout = XmlConvert.ToString(TimeSpan.FromMinutes(1))
        };
        await this.ExecuteSearch(query);
    }

    /// <summary>
    /// Replays a stored query. _selectedQueryHistory is set first so UpdateHistory trims the list
    /// instead of adding to it. The resource, range and layout are restored from the entry; the
    /// layout is matched by image count. The toggle call flips the list's visibility, which closes
    /// it when run from the open list.
    /// </summary>
    private async void ExecuteHistoryQueryCommand(string key)
    {
        this._selectedQueryHistory = this.SearchQueryHistory.First<SearchHistory>(historyQuery => historyQuery.Key == key);
        this.ThumbnailSearchResultsVm?.Reset();
        this.SearchControlVm.SetSelectedItem(this._selectedQueryHistory.ResourceId);
        this.ResourceModel = this.SearchControlVm.SelectedItem.ResourceModel;
        this.From = this._selectedQueryHistory.Query.StartTime;
        this.To = this._selectedQueryHistory.Query.EndTime;
        this.ToggleHistoryQueryListCommand.Execute();
        this.CurrentLayout = this.ResultLayouts.FirstOrDefault(layout => layout.RequestCount == this._selectedQueryHistory.Query.ImageCount);
        await this.ExecuteSearch(this._selectedQueryHistory.Query);
    }

    /// <summary>
    /// Reruns the last successful query with the new image count. The copy from CloneQuery keeps
    /// SearchQuery unchanged until this search succeeds. Before any successful search, the query is
    /// built from the current resource and range.
    /// </summary>
    private async void ExecuteChangeLayoutCommand(ResultLayout layout)
    {
        this.ThumbnailSearchResultsVm.Reset();
        this.CurrentLayout = layout;
        ThumbnailSearchQuery query = this.SearchQuery != null ? this.CloneQuery(this.SearchQuery) : new ThumbnailSearchQuery
        {
            SourceId = this.ResourceModel.Id.ToString(),
            StartTime = this.From,
            EndTime = this.To,
            Timeout = XmlConvert.ToString(TimeSpan.FromMinutes(1))
        };
        query.ImageCount = this.CurrentLayout.RequestCount;
        if (this.ShowSearchQueryWindow)
        {
            this.ShowSearchQueryWindow = false;
        }
        await this.ExecuteSearch(query);
    }

    private bool CanExecuteChangeLayoutCommand(ResultLayout layout) => this.CurrentLayout != layout;

    private void ExecuteToggleHistoryQueryListCommand() => this.ShowHistoryQueryList = !this.ShowHistoryQueryList;

    private bool CanExecuteToggleMaskCommand() => this.AllowOverrideMasking && (this.ThumbnailSearchResultsVm?.ResourceModel?.Masks?.Any<MaskData>() ?? false);

    private void ExecuteToggleMaskCommand() => this.MaskOn = !this.MaskOn;

    private void ExecuteToggleSearchQueryWindowCommand() => this.ShowSearchQueryWindow = !this.ShowSearchQueryWindow;

    /// <summary>
    /// Sets the picker's visibility instead of flipping it: it shows only with results and without
    /// the detailed view. When the detailed view is on, the query window and history list are
    /// closed as well.
    /// </summary>
    private void ExecuteToggleLayoutSelectionWindowCommand()
    {
        this.ShowLayoutSelectionWindow = ThumbnailSearchResultsVm != null && !this.ShowDetailedView;
        if (ThumbnailSearchResultsVm == null || !this.ShowDetailedView)
        {
            return;
        }

        this.ShowSearchQueryWindow = false;
        this.ShowHistoryQueryList = false;
    }

    /// <summary>
    /// Cancels and disposes the search source and leaves the field null, so no stream left running
    /// can reach it. It then closes both panels, returns to the 6x3 layout, disposes and drops the
    /// results, and resets the search control.
    /// </summary>
    private void ExecuteBackCommand()
    {
        this._cts?.Cancel();
        this._cts?.Dispose();
        this._cts = null;
        this.ShowSearchQueryWindow = false;
        this.ShowHistoryQueryList = false;
        this.CurrentLayout = this.ResultLayouts.FirstOrDefault(layout => layout.RequestCount == RequestCount18);
        this.ThumbnailSearchResultsVm?.Dispose();
        this.ThumbnailSearchResultsVm = null;
        this.SearchControlVm.Reset();
        this.HideProgressSpinner();
    }

    /// <summary>
    /// Only one search runs at a time: any previous source is detached from the field before it is
    /// cancelled and disposed. Results come in batches on the UI dispatcher. The finally block runs
    /// once the subscription is set up, so the spinner is hidden and SearchCommand requeried while
    /// batches may still be arriving.
    /// </summary>
    private async Task ExecuteSearch(ThumbnailSearchQuery query)
    {
        try
        {
            this.NoResultVm = null;
            if (this._cts != null)
            {
                try
                {
                    // The field is cleared before Cancel so that nothing reading _cts during
                    // cancellation gets a source that is about to be disposed.
                    var temp = this._cts;
                    this._cts = null;
                    temp.Cancel();
                    temp.Dispose();
                }
                catch (Exception ex)
                {
                }
            }
            this.ShowProgressSpinner();
            this.SearchCommand.RaiseCanExecuteChanged();
            this._cts = new CancellationTokenSource();
            var resultFound = false;
            var localCts = this._cts;
            // Each search gets its own token through localCts, so cancelling an older search does
            // not affect this one. The two numeric arguments are passed through as they stand.
            IObservable<ThumbnailSearchResult> resultStream = await this._searchProvider.GetThumbnailSearchResultStream(query, localCts.Token, 300, 300);
            resultStream.ObserveOn(Application.Current.Dispatcher).Subscribe(
                result =>
                {
                    // value records whether any tile had been shown before this batch. Example: an
                    // empty batch leaves resultFound false. A batch of 5 then sets it true with
                    // value false, so the grid is built. A later batch of 3 has value true and is
                    // appended.
                    var value = resultFound;
                    resultFound = resultFound || (result?.Thumbnails?.Any() ?? false);
                    if (!value && resultFound)
                    {
                        this.SetThumbnailSearchResults(result);
                    }
                    else if (result?.Thumbnails?.Any() ?? false)
                    {
                        this.UpdateThumbnailSearchResults(result);
                    }
                },
                () =>
                {
                    try
                    {
                        // History is recorded only for a search that returned at least one
                        // thumbnail. An empty search clears the grid and offers a retry bound to
                        // SearchCommand.
                        if (resultFound)
                        {
                            this.UpdateHistory(query);
                        }
                        else
                        {
                            this.SetThumbnailSearchResults(null);
                            this.NoResultVm = new NoResultVm
                            {
                                TryAgainCommand = this.SearchCommand
                            };
                        }

                        // The field is cleared only if it still holds this search's source, so a
                        // newer search's source stays reachable through _cts.
                        if (this._cts == localCts)
                        {
                            this._cts = null;
                        }

                        // A cancelled source is disposed by whoever cancelled it, so only an
                        // uncancelled one is disposed here.
                        if (!localCts.IsCancellationRequested)
                        {
                            localCts.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            );
        }
        catch (TaskCanceledException ex)
        {
        }
        catch (OperationCanceledException ex)
        {
        }
        finally
        {
            this.HideProgressSpinner();
            this.SearchCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// On a replay, every entry from the top down to and including the replayed one is removed.
    /// Example: history [A, B, C, D] with C replayed gives selectedIndex 2, three removals, and
    /// [D]. If the entry is no longer present, IndexOf gives -1 and nothing is removed.
    /// </summary>
    private void UpdateHistory(ThumbnailSearchQuery query)
    {
        if (this._selectedQueryHistory != null)
        {
            for (int selectedIndex = this.SearchQueryHistory.IndexOf(this._selectedQueryHistory), index = 0; index <= selectedIndex; ++index)
            {
                this.SearchQueryHistory.RemoveAt(0);
            }
            this._selectedQueryHistory = null;
        }
        else
        {
            // For a new search, the previous successful query, if any, is added to history with
            // its own resource. The search that just finished is only stored as SearchQuery and
            // becomes a history entry after the next success.
            SearchHistory searchHistory = null;
            if (this.SearchQuery != null)
            {
                searchHistory = this.CreateHistoryObject();
            }
            if (searchHistory != null)
            {
                this.SearchQueryHistory.Add(searchHistory);
            }
        }
        // SearchQuery holds the last query that produced results, and ExecuteChangeLayoutCommand
        // clones it. A layout change before any successful search builds a query from the current
        // resource and time range instead.
        this.SearchQuery = query;
        // Kept separately from ResourceModel so the history entry keeps this search's resource
        // even if the selection changes before the next search.
        this._searchHistoryResourceModel = this.ResourceModel;
    }

    /// <summary>
    /// Builds a fresh grid, creating the results view model on first use. A null result gives an
    /// empty grid. Tiles are numbered from 1. Tile i's Right and tile i+1's Left share one
    /// Junction, so a drill-down between them searches the span between their times.
    /// </summary>
    private void SetThumbnailSearchResults(ThumbnailSearchResult searchResult)
    {
        if (this.ThumbnailSearchResultsVm == null)
        {
            this.ThumbnailSearchResultsVm = new SearchResultsVm(this._localeService)
            {
                ReturnToSearchCommand = this.BackToSearchResultsScreenCommand
            };
        }
        this.ThumbnailSearchResultsVm.ResourceModel = this.ResourceModel;
        this.ThumbnailSearchResultsVm.From = this.From;
        this.ThumbnailSearchResultsVm.To = this.To;
        this.ResultLayouts?.ForEach(item => item.ChangeLayoutCommand.RaiseCanExecuteChanged());
        // The mask defaults to on whenever the resource has masks; ToggleMaskCommand is requeried
        // because its CanExecute depends on those masks.
        this.MaskOn = this.ResourceModel?.Masks?.Any() ?? false;
        this.ToggleMaskCommand.RaiseCanExecuteChanged();
        List<ThumbnailDetailsModel> source = new List<ThumbnailDetailsModel>();
        if (searchResult != null)
        {
            Junction previousJunction = null;
            int count = searchResult.Thumbnails.Count;
            // Example with thumbnails at t1, t2, t3: J1 spans t1 to t2 and J2 spans t2 to t3. Tile
            // 1 has Left null and Right J1, tile 2 has J1 and J2, and tile 3 has Left J2, Right
            // null and IsLastTile. The J3 created on the last pass is not attached to any tile.
            for (int index = 1; index <= count; ++index)
            {
                Junction junction = new Junction()
                {
                    StartTime = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime)
                };
                if (previousJunction != null)
                {
                    previousJunction.EndTime = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime);
                }

                if (index == count)
                {
                    source.Add(new ThumbnailDetailsModel()
                    {
                        Index = index,
                        Time = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime),
                        Uri = searchResult.Thumbnails[index - 1].HttpUri,
                        Left = previousJunction,
                        IsLastTile = true,
                        Right = null,
                        ShowDetailedViewCommand = this.ShowDetailedViewCommand
                    });
                }
                else
                {
                    source.Add(new ThumbnailDetailsModel()
                    {
                        Index = index,
                        Time = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime),
                        Uri = searchResult.Thumbnails[index - 1].HttpUri,
                        Left = previousJunction,
                        Right = junction,
                        ShowDetailedViewCommand = this.ShowDetailedViewCommand
                    });
                }
                previousJunction = junction;
            }
        }
        this.ThumbnailSearchResultsVm.Thumbnails = new ObservableCollection<ThumbnailDetailsModel>(source);

        if (this.ThumbnailSearchResultsVm.Thumbnails.Any())
        {
            foreach (var v in this.ThumbnailSearchResultsVm.Thumbnails)
            {
                v.ShowProgressSpinner();
            }

            // Every new tile shows its spinner for five seconds, cleared from a thread-pool task.
            // The task reads the collection that is current when the delay ends.
            Task.Run(async () =>
            {
                await Task.Delay(5000);

                foreach (var v in this.ThumbnailSearchResultsVm.Thumbnails)
                {
                    v.HideProgressSpinner();
                }
            });
        }
        else
        {
            this.ThumbnailSearchResultsVm.HideProgressSpinner();
        }
    }

    /// <summary>
    /// Appends a batch to the existing grid. A bridging Junction links the old last tile to the new
    /// first tile, running from the old last tile's time to the new first tile's time. The old tile
    /// loses IsLastTile, so only the final appended tile keeps it.
    /// </summary>
    private void UpdateThumbnailSearchResults(ThumbnailSearchResult searchResult)
    {
        List<ThumbnailDetailsModel> thumbnailList = new List<ThumbnailDetailsModel>();
        if (searchResult != null)
        {
            Junction previousFirstJunction = new Junction();
            ThumbnailDetailsModel firstInPreviousList = this.ThumbnailSearchResultsVm.Thumbnails.FirstOrDefault<ThumbnailDetailsModel>(v => v.IsLastTile);

            if (firstInPreviousList != null)
            {
                firstInPreviousList.IsLastTile = false;
                firstInPreviousList.Right = previousFirstJunction;
                previousFirstJunction.StartTime = firstInPreviousList.Time.GetLocalTime(this._userSettingsService.UseLocalTime);
            }

            Junction junction1 = null;
            int count = searchResult.Thumbnails.Count;
            for (int index = 1; index <= count; ++index)
            {
                Junction junction2 = new Junction()
                {
                    StartTime = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime)
                };

                if (junction1 != null)
                {
                    junction1.EndTime = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime);
                }

                if (index == count)
                {
                    thumbnailList.Add(new ThumbnailDetailsModel()
                    {
                        Index = index + this.ThumbnailSearchResultsVm.Thumbnails.Count,
                        Time = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime),
                        Uri = searchResult.Thumbnails[index - 1].HttpUri,
                        Left = junction1,
                        IsLastTile = true,
                        Right = null,
                        ShowDetailedViewCommand = this.ShowDetailedViewCommand
                    });
                }
                else
                {
                    thumbnailList.Add(new ThumbnailDetailsModel()
                    {
                        Index = index + this.ThumbnailSearchResultsVm.Thumbnails.Count,
                        Time = searchResult.Thumbnails[index - 1].Time.GetLocalTime(this._userSettingsService.UseLocalTime),
                        Uri = searchResult.Thumbnails[index - 1].HttpUri,
                        Left = junction1,
                        Right = junction2,
                        ShowDetailedViewCommand = this.ShowDetailedViewCommand
                    });
                }
                junction1 = junction2;
            }
            ThumbnailDetailsModel firstInLatestList = thumbnailList[0];
            previousFirstJunction.EndTime = firstInLatestList.Time;
            firstInLatestList.Left = previousFirstJunction;
        }
        this.ThumbnailSearchResultsVm.Thumbnails.AddRange(thumbnailList);
        if (this.ThumbnailSearchResultsVm.Thumbnails.Any())
        {
            // Only the newly added tiles get the five-second spinner; tiles already shown are left
            // as they are.
            foreach (var v in thumbnailList)
            {
                v.ShowProgressSpinner();
            }

            Task.Run(async () =>
            {
                await Task.Delay(5000);

                foreach (var v in thumbnailList)
                {
                    v.HideProgressSpinner();
                }
            });
        }
        else
        {
            this.ThumbnailSearchResultsVm.HideProgressSpinner();
        }
    }

    /// <summary>
    /// Labels the entry as "name | layout | start, end". An image count of 32 reads 8x4, 8 reads
    /// 4x2, and any other count reads 6x3. The query is copied so later changes to SearchQuery do
    /// not change the stored entry.
    /// </summary>
    private SearchHistory CreateHistoryObject()
    {
        var resourceModel = this._searchHistoryResourceModel ?? this.ResourceModel;
        return new SearchHistory()
        {
            ResourceName = resourceModel.Name,
            ResourceId = resourceModel.Id,
            Key = $"{resourceModel.Name} | {(this.SearchQuery.ImageCount == RequestCount32 ? Caption8by4 : this.SearchQuery.ImageCount == RequestCount8 ? Caption4by2 : Caption6by3)} | {this.SearchQuery.StartTime}, {this.SearchQuery.EndTime}",
            Query = this.CloneQuery(this.SearchQuery),
            RunHistoryCommand = this.RunHistoryQueryCommand
        };
    }

    /// <summary>
    /// Field-by-field copy of all five query values, so the copy and the original can be changed
    /// independently.
    /// </summary>
    private ThumbnailSearchQuery CloneQuery(ThumbnailSearchQuery query) => new ThumbnailSearchQuery()
    {
        SourceId = query.SourceId,
        StartTime = query.StartTime,
        EndTime = query.EndTime,
        ImageCount = query.ImageCount,
        Timeout = query.Timeout
    };

    /// <summary>
    /// SelectedThumbnail is cleared before the chosen tile is assigned, so choosing the same tile
    /// again still assigns a new value. The toggle command then hides the layout picker and closes
    /// both panels, because the detailed view is now on.
    /// </summary>
    private void ExecuteShowDetailedViewCommand(ThumbnailDetailsModel selectedThumbnail)
    {
        this.ShowDetailedView = true;
        this.ThumbnailSearchResultsVm.SelectedThumbnail = null;
        this.ThumbnailSearchResultsVm.IsMediaPlaybackAllowed = true;
        this.ThumbnailSearchResultsVm.SelectedThumbnail = selectedThumbnail;
        this.ToggleLayoutSelectionWindowCommand?.Execute();
    }

    /// <summary>
    /// Unloads the detailed view's content before leaving it; the toggle then shows the layout
    /// picker again, since results still exist.
    /// </summary>
    private void ExecuteBackToSearchResultsCommand()
    {
        this.ThumbnailSearchResultsVm?.Unload();
        this.ShowDetailedView = false;
        this.ToggleLayoutSelectionWindowCommand?.Execute();
    }

    /// <summary>
    /// Keeps the results view model's resource in step with this instance; before any results exist
    /// there is nothing to update.
    /// </summary>
    protected override void OnResourceModelUpdate(ResourceModel value)
    {
        if (this.ThumbnailSearchResultsVm == null)
        {
            return;
        }

        this.ThumbnailSearchResultsVm.ResourceModel = value;
    }
}

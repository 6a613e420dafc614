/*
 * Runs the museum search screen in three stages. The user picks a resource and time range in the
 * search control, the search command loads a playback image for that range into a canvas view
 * model, and the canvas then sends a region that starts an episode search. That search gets a
 * token and polls the provider for batches of episodes, which become thumbnails in a results view
 * model. One CancellationTokenSource field is shared by these stages, so starting a new stage
 * cancels the one running. Authorization and server-feature streams set visibility, export,
 * masking and AI-filter flags.
 */
namespace Dravavik.Search.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation.Regions;
using Dravavik.Search.Helpers;
using System.Reactive.Linq;
using System.Windows.Input;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.Services;
using Dravavik.Common.Extensions;

public class MuseumSearchVm : SearchVm
{
    /// <summary>
    /// Backslashes make the colons literal instead of the culture's time separator, and the
    /// fraction digits and Z are literal text, so milliseconds are always written as 000.
    /// </summary>
    private const string DateFormat = "yyyy-MM-ddTHH\\:mm\\:ss.000Z";
    private readonly IDisposable _authZSubscription;
    private readonly ISearchProvider _searchProvider;
    private readonly IUserSettingsService _userSettingsService;

    /// <summary>
    /// Copied into each thumbnail when it is built, so a later change only affects thumbnails
    /// created afterwards.
    /// </summary>
    private bool _allowExport;

    /// <summary>
    /// Shared by the image fetch, the token request and the polling loop; each of them cancels the
    /// previous source before starting. It is null when nothing is running.
    /// </summary>
    private CancellationTokenSource _cts;

    private MuseumSearchToken _museumSearchToken;

    private ServerFeatures _serverFeatures;

    private DialogVm _warningDialogVm;

    public bool _alSupportedCamera;

    private bool _enableAiFilter;

    private DateTime _from;

    /// <summary>
    /// Remaining episode budget sent with each poll and reduced by the size of every batch; for
    /// example 25 minus a batch of 10 leaves 15 for the next request.
    /// </summary>
    private int _maxResults = 25;

    private bool _maskOn;

    private MuseumSearchCanvasVm _museumSearchCanvasVm;

    private SearchResultsVm _museumSearchResultsVm;

    private NoResultVm _noResultVm;

    private bool _showEpisodeSearchSpinner;

    private bool _showSearchQueryWindow;

    private bool _showSearchResultsWindow;

    private bool _showSelectionPopup;

    private bool _showSettingPopup;

    private DateTime _to;

    public MuseumSearchVm(ISearchProvider searchProvider, IResourceService resourceService,
        IDialogService dialogService, IUserSettingsService userSettingsService,
        IAppVersionHandler appVersionHandler, IResourceVmFactory resourceVmFactory)
    {
        _auditLogger.Register("Search_Museum");
        _userSettingsService = userSettingsService;

        _searchProvider = searchProvider;
        SearchType = SearchTypes.Museum;

        // Kept so Dispose can end the subscription.
        _authZSubscription =
            GetAuthZStream().Subscribe(ValidateAuthZ);

        // Video resources qualify only when playback mode is allowed, analytic resources qualify
        // regardless, and both kinds must support museum search.
        var stream = resourceService.ResourceStream.Select(v => v.Where(r =>
                ((r.ResourceType == ResourceType.Video && r.AllowPlayBackMode) || r.ResourceType == ResourceType.Analytic) && r.SupportsMuseumSearch).ToList());
        SearchControlVm = new SearchControlVm(stream, dialogService, userSettingsService, resourceVmFactory);
        // The five-year window is measured once, from construction time, and is not moved forward
        // later.
        SearchControlVm.SetRangeLimit(DateTime.Now.AddYears(-5), DateTime.Now);
        // The control's search button runs this view model's command, so CanExecuteSearchCommand
        // also gates it.
        SearchControlVm.SearchCommand = SearchCommand;
        _cts = new CancellationTokenSource();

        Context = "MuseumSearchVm";
        CreateDialogVms();

        appVersionHandler.SupportedFeaturesStream.Subscribe(v =>
        {
            _serverFeatures = v;
            // A null feature set turns the AI filter off. The same object is later passed to a new
            // canvas and checked when building episode queries.
            EnableAIFilter = _serverFeatures?.MuseumSearchAIFiltersSupported ?? false;
        });
    }

    public bool AlSupportedCamera
    {
        get => _alSupportedCamera;
        set => SetProperty(ref _alSupportedCamera, value);
    }

    public bool _allowOverrideMasking;
    public bool AllowOverrideMasking
    {
        get => _allowOverrideMasking;
        set => SetProperty(ref _allowOverrideMasking, value);
    }

    public bool EnableAIFilter
    {
        get => _enableAiFilter;
        set => SetProperty(ref _enableAiFilter, value);
    }

    public DateTime From
    {
        get => _from;

        set
        {
            // The canvas is forwarded the new value so it stays in step; before the first search
            // the canvas is still null.
            SetProperty(ref _from, value);

            if (MuseumSearchCanvasVm != null) MuseumSearchCanvasVm.From = value;
        }
    }

    /// <summary>
    /// Computed from ResourceModel, so ExecuteSearchCommand raises its change notification by hand.
    /// </summary>
    public MaskData[] MaskData => ResourceModel?.Masks;

    public bool MaskOn
    {
        get => _maskOn;
        set
        {
            SetProperty(ref _maskOn, value);
            if (MuseumSearchResultsVm != null)
            {
                MuseumSearchResultsVm.MaskOn = value;
            }
        }
    }

    public MuseumSearchCanvasVm MuseumSearchCanvasVm
    {
        get => _museumSearchCanvasVm;
        set => SetProperty(ref _museumSearchCanvasVm, value);
    }

    public SearchResultsVm MuseumSearchResultsVm
    {
        get => _museumSearchResultsVm;
        set => SetProperty(ref _museumSearchResultsVm, value);
    }

    public NoResultVm NoResultVm
    {
        get => _noResultVm;
        set => SetProperty(ref _noResultVm, value);
    }

    public bool ShowEpisodeSearchSpinner
    {
        get => _showEpisodeSearchSpinner;
        set
        {
            SetProperty(ref _showEpisodeSearchSpinner, value);
            // NextResultsCommand depends on this flag, so its availability is re-evaluated on
            // every change.
            NextResultsCommand.RaiseCanExecuteChanged();
            if (MuseumSearchResultsVm != null)
                if (value)
                    MuseumSearchResultsVm.ShowProgressSpinner();
                else
                    MuseumSearchResultsVm.HideProgressSpinner();
        }
    }

    public bool ShowSearchQueryWindow
    {
        get => _showSearchQueryWindow;
        set
        {
            // CanExecuteSearchCommand allows a search during the spinner while this window is
            // open, so the command is re-evaluated.
            SetProperty(ref _showSearchQueryWindow, value);
            SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool ShowSearchResultsWindow
    {
        get => _showSearchResultsWindow;
        set => SetProperty(ref _showSearchResultsWindow, value);
    }

    public bool ShowSelectionPopup
    {
        get => _showSelectionPopup;
        set
        {
            SetProperty(ref _showSelectionPopup, value);
            SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool ShowSettingPopup
    {
        get => _showSettingPopup;
        set
        {
            SetProperty(ref _showSettingPopup, value);
            SearchCommand?.RaiseCanExecuteChanged();
        }
    }

    public DateTime To
    {
        get => _to;

        set
        {
            SetProperty(ref _to, value);

            if (MuseumSearchCanvasVm != null) MuseumSearchCanvasVm.To = value;
        }
    }

    protected override void OnResourceModelUpdate(ResourceModel value)
    {
        // The canvas, when one exists, receives the new resource so the image and the resource
        // stay matched.
        if (MuseumSearchCanvasVm != null) MuseumSearchCanvasVm.ResourceModel = value;
        AlSupportedCamera = value?.AlSupportedCamera ?? false;
    }

    private ICommand _closeDialogCommand;
    public ICommand CloseDialogCommand =>
        _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCloseCommand));

    private DelegateCommand _nextResultsCommand;
    public DelegateCommand NextResultsCommand =>
        _nextResultsCommand ??= new DelegateCommand(ExecuteNextResults, CanExecuteNextResultsCommand);

    private DelegateCommand _returnToSearchCommand;
    public DelegateCommand ReturnToSearchCommand =>
        _returnToSearchCommand ?? (_returnToSearchCommand = new DelegateCommand(ExecuteReturnToSearchCommand));

    private DelegateCommand _searchCommand;
    public DelegateCommand SearchCommand =>
        _searchCommand ??= new DelegateCommand(ExecuteSearchCommand, CanExecuteSearchCommand);

    private ICommand _searchEpisodesCommand;

    public ICommand SearchEpisodesCommand =>
        _searchEpisodesCommand ?? (_searchEpisodesCommand = new DelegateCommand<List<short>>(ExecuteSearchEpisodesCommand));

    private DelegateCommand<ThumbnailDetailsModel> _showDetailedViewCommand;
    public DelegateCommand<ThumbnailDetailsModel> ShowDetailedViewCommand =>
        _showDetailedViewCommand ?? (_showDetailedViewCommand = new DelegateCommand<ThumbnailDetailsModel>(ExecuteShowDetailedViewCommand));

    private DelegateCommand _toggleMaskCommand;
    public DelegateCommand ToggleMaskCommand =>
        _toggleMaskCommand ?? (_toggleMaskCommand = new DelegateCommand(ExecuteToggleMaskCommand, CanExecuteToggleMaskCommand));

    private DelegateCommand _toggleSearchQueryWindow;
    public DelegateCommand ToggleSearchQueryWindow =>
        _toggleSearchQueryWindow ?? (_toggleSearchQueryWindow = new DelegateCommand(ExecuteToggleSearchQueryWindowCommand));

    private bool CanExecuteNextResultsCommand()
    {
        // Tracing the null check: no results view model gives true, EpisodeSearchInProgress true
        // gives true, and false gives false, all only while the spinner is off.
        return ShowEpisodeSearchSpinner != true && MuseumSearchResultsVm?.EpisodeSearchInProgress != false;
    }


    private bool CanExecuteSearchCommand()
    {
        // Needs a selected resource and a changed time, and also either no spinner or an open
        // query window.
        return SearchControlVm.SelectedItem != null && SearchControlVm.IsTimeChanged &&
               (!ShowSpinner || ShowSearchQueryWindow);
    }

    private bool CanExecuteToggleMaskCommand()
    {
        // Needs override permission and at least one mask on the current resource.
        return _allowOverrideMasking && ResourceModel?.Masks?.Any() == true;
    }

    private void CreateDialogVms()
    {
        // One dialog instance is reused for every warning; its content is replaced each time, and
        // both buttons only close it.
        _warningDialogVm = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 100, 0, 0),
            Width = 350,
            Height = 200,
            ShowHeader = true,
            Header = _localeService.GetLocaleString("errorTxt"),
            CancelCommand = CloseDialogCommand,
            OkCommand = CloseDialogCommand
        };
    }

    private void ExecuteCloseCommand()
    {
        HideDialog();
    }

    private void ExecuteNextResults()
    {
        // A GetEpisodes loop that is still running reads _maxResults on its next pass, so it asks
        // for up to 25 more episodes.
        ShowEpisodeSearchSpinner = true;
        _maxResults = 25;
    }

    /// <summary>
    /// Cancels any fetch or poll and drops the results, token and budget, which brings the view
    /// back to the search canvas.
    /// </summary>
    private void ExecuteReturnToSearchCommand()
    {
        // In case we were in the middle of a search
        _cts?.Cancel();
        _cts?.Dispose();
        // Setting the field to null makes later "_cts?." calls do nothing.
        _cts = null;

        NoResultVm = null;
        _maxResults = 0;
        _museumSearchToken = null;
        ShowSearchResultsWindow = false;
        MuseumSearchResultsVm?.Dispose();
        MuseumSearchResultsVm = null;
        ShowEpisodeSearchSpinner = false;
    }

    private async void ExecuteSearchCommand()
    {
        try
        {
            NoResultVm = null;
            ShowSearchQueryWindow = false;
            ShowSelectionPopup = false;
            ShowSettingPopup = false;
            MaskOn = false;
            ShowProgressSpinner();
            SearchCommand.RaiseCanExecuteChanged();

            // The field is detached before cancelling, and any exception from Cancel or Dispose is
            // ignored, so the new search still starts.
            if (_cts != null)
            {
                try
                {
                    var temp = _cts;
                    _cts = null;
                    temp.Cancel();
                    temp.Dispose();
                }
                catch (Exception)
                {
                }
            }

            _cts = new CancellationTokenSource();

            // The selection is copied into this view model before the await, so the range and
            // resource used below belong to this search.
            ResourceModel = SearchControlVm.SelectedItem.ResourceModel;
            RaisePropertyChanged(nameof(MaskData));
            From = SearchControlVm.From;
            To = SearchControlVm.To;
            ResourceIconKey = ResourceModel.GetResourceKey();

            // Clears the previous image while the new one loads.
            if (MuseumSearchCanvasVm != null) MuseumSearchCanvasVm.ImageUrl = null;

            // Held locally because _cts may be replaced by another search while the await is
            // pending; only this search's source is cleared and disposed afterwards.
            var tokenSource =
                _cts;

            // Returns an image URL and an error code for the resource and range.
            var (imageUrl, errCode) = await _searchProvider
                .GetMuseumSearchPlaybackImage(ResourceModel.Id.ToString(), From, To, _cts.Token, 880, 756);
            try
            {
                // The field is cleared only if no later operation has replaced it.
                if (_cts == tokenSource) _cts = null;

                tokenSource?.Dispose();

                // The canvas is created on the first completed search and reused afterwards; each
                // search gives it a fresh range, resource and image.
                MuseumSearchCanvasVm ??= new MuseumSearchCanvasVm(_serverFeatures);
                MuseumSearchCanvasVm.To = To;
                MuseumSearchCanvasVm.From = From;
                MuseumSearchCanvasVm.ResourceModel = ResourceModel;
                MuseumSearchCanvasVm.ImageUrl = imageUrl;
                // An empty or blank URL shows the no-result panel, whose try-again button reruns
                // this command.
                if (string.IsNullOrWhiteSpace(imageUrl))
                {
                    NoResultVm = new NoResultVm
                    {
                        TryAgainCommand = SearchCommand
                    };
                }
                else
                {
                    MuseumSearchCanvasVm.SearchEpisodesCommand = SearchEpisodesCommand;
                    ToggleMaskCommand.RaiseCanExecuteChanged();
                    // Masking starts on whenever the resource has masks.
                    MaskOn = ResourceModel?.Masks?.Any() == true;
                }

                // A warning appears only for a nonzero code with a null URL. Code 204 selects one
                // locale key; any other code selects the general key.
                if (errCode != 0 && imageUrl == null)
                {
                    _warningDialogVm.Content = new AlertVm
                    {
                        IsCancelVisible = false,
                        Content = _localeService.GetLocaleString(errCode == 204 ? "search_uri_is_undefined" : "3305")
                    };
                    ShowDialog(_warningDialogVm);
                }
            }
            catch (Exception ex)
            {
                _systemLogger.Error(ex.Message);
            }

            // The AI filter resets after every search, including searches that failed inside the
            // try above.
            MuseumSearchCanvasVm?.ResetAIFilter();

            HideProgressSpinner();
            SearchCommand.RaiseCanExecuteChanged();

            tokenSource = null;
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
        }
        finally
        {
            HideProgressSpinner();
            SearchCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Runs when the canvas sends a region. It gets a search token, and only if the token is
    /// non-empty builds a fresh results view model and starts polling.
    /// </summary>
    private async void ExecuteSearchEpisodesCommand(List<short> region)
    {
        try
        {
            _maxResults = 25;
            _museumSearchToken = await GetEpisodeSearchToken(region);

            if (!string.IsNullOrEmpty(_museumSearchToken?.SearchToken))
            {
                MuseumSearchResultsVm = new SearchResultsVm(_localeService)
                {
                    ReturnToSearchCommand = ReturnToSearchCommand,
                    NextResultsCommand = NextResultsCommand,
                    ResourceModel = ResourceModel,
                    From = From,
                    To = To,
                    ShowExportButtonAndSearchResultMessage = true,
                    IsMediaPlaybackAllowed = true,
                    MaskOn = MaskOn
                };

                ShowSearchQueryWindow = false;
                ShowSelectionPopup = false;
                ShowSettingPopup = false;
                ShowSearchResultsWindow = true;
                // Not awaited; the polling loop runs on its own, and ReturnToSearchCommand or a
                // new search stops it through _cts.
                GetEpisodes(_museumSearchToken);
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
        }
    }

    private void ExecuteShowDetailedViewCommand(ThumbnailDetailsModel selectedThumbnail)
    {
        MuseumSearchResultsVm.SelectedThumbnail = selectedThumbnail;
    }

    private void ExecuteToggleMaskCommand()
    {
        MaskOn = !MaskOn;
    }

    private void ExecuteToggleSearchQueryWindowCommand()
    {
        ShowSearchQueryWindow = !ShowSearchQueryWindow;
    }

    /// <summary>
    /// Each pass requests up to _maxResults episodes, appends them as thumbnails, lowers the budget
    /// and waits one second. This repeats until cancellation, an empty or finished result, or
    /// removal of the results view model.
    /// </summary>
    private async void GetEpisodes(MuseumSearchToken token)
    {
        try
        {
            // In case we were in the middle of a search
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            // The local copy makes the loop watch its own source even after _cts is replaced.
            var tokenSource = _cts;

            while (!tokenSource.IsCancellationRequested)
            {
                // The spinner shows only while budget remains. For example, a first batch of 25
                // leaves 0, so the next pass hides the spinner but keeps polling.
                ShowEpisodeSearchSpinner = _maxResults > 0;
                MuseumSearchResultsVm.EpisodeSearchInProgress = true;

                MuseumSearchProgress  result;
                try
                {
                    result = await _searchProvider.GetMuseumSearchResult(token, tokenSource.Token, _maxResults);
                }
                catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
                {
                    return;
                }

                // Ends on a missing episode list, a finished search with no episodes, or results
                // that were closed meanwhile.
                if (result?.Episodes == null ||
                    (result.SearchState == SearchState.Done && result.Episodes.Any() == false) ||
                    MuseumSearchResultsVm == null)
                {
                    // If thumbnails already exist, the loop stops and keeps them; otherwise the
                    // results are swapped for the no-result panel.
                    if ((MuseumSearchResultsVm?.Thumbnails?.Count ?? 0) != 0) break;

                    if (MuseumSearchResultsVm != null) NoResultVm = new NoResultVm();
                    MuseumSearchResultsVm = null;
                    return;
                }

                var imgHeight = 300;
                var imgWidth = 300;
                var thumbnails = result.Episodes.Select(v =>
                {
                    // The URI is trimmed before width and height are appended to it as extra query
                    // parameters.
                    v.Uri = v.Uri.Trim();

                    // Select is lazy, so Index is assigned during AddRange, and the shared Count
                    // keeps numbering across batches: a second batch of 3 after 10 gets 11 to 13.
                    return new ThumbnailDetailsModel
                    {
                        EndTime = v.EndTime.GetLocalTime(_userSettingsService.UseLocalTime),
                        Time = v.StartTime.GetLocalTime(_userSettingsService.UseLocalTime),
                        Uri = $"{v.Uri}&width={imgWidth}&height={imgHeight}",
                        Index = ++MuseumSearchResultsVm.Count,
                        CanShowExportCheckBox = _allowExport,
                        CanShowEpisodeDuration = true,
                        ThumbnailCheckedCommand = MuseumSearchResultsVm.ThumbnailCheckedCommand,
                        ShowDetailedViewCommand = ShowDetailedViewCommand
                    };
                });
                MuseumSearchResultsVm.Thumbnails.AddRange(thumbnails);

                // The placeholder is replaced with the running total of thumbnails, not with the
                // size of the latest batch.
                MuseumSearchResultsVm.SearchResultMessage = _localeService.GetLocaleString("museum_found_results")
                    .Replace("%RESULTS%", MuseumSearchResultsVm.Thumbnails.Count.ToString());
                _maxResults -= result.Episodes.Length;
                // This delay does not take the token, so cancellation is noticed at the loop check
                // or during the next request.
                await Task.Delay(1000);
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
        }
        finally
        {
            // Always clears the spinner and the in-progress flag, whatever way the loop ended.
            ShowEpisodeSearchSpinner = false;
            if (MuseumSearchResultsVm != null) MuseumSearchResultsVm.EpisodeSearchInProgress = false;
        }
    }

    /// <summary>
    /// Builds the query from the UTC-formatted range and the canvas settings and returns the
    /// provider's token, or null after a cancellation.
    /// </summary>
    private async Task<MuseumSearchToken> GetEpisodeSearchToken(List<short> region)
    {
        try
        {
            ShowEpisodeSearchSpinner = true;
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var request = new MuseumSearchEpisodeQuery
            {
                EndTime = To.ToUniversalTime().ToString(DateFormat),
                Sensitivity = MuseumSearchCanvasVm.MuseumSearchSettingsVm.SelectedObjectSizeInBlocks,
                StartTime = From.ToUniversalTime().ToString(DateFormat),
                SearchWindowSize =
                    FormattableString.Invariant($"PT{MuseumSearchCanvasVm.MuseumSearchSettingsVm.SelectedEpisodeTimeInSec:0.0}00S"),
                Timeout = System.Xml.XmlConvert.ToString(TimeSpan.FromSeconds(40)),
                RegionOfInterest = region.ToArray()
            };

            // AI object-type fields are sent only when the server reports support for them.
            if (_serverFeatures?.MuseumSearchAIFiltersSupported == true)
            {
                request.ObjectTypeSearch = MuseumSearchCanvasVm.MuseumSearchAIQueryVm.ObjectTypeSearch;
                request.SelectedObjectTypes = MuseumSearchCanvasVm.MuseumSearchAIQueryVm.SelectedObjectTypes;
            }

            return await _searchProvider.GetMuseumSearchToken(ResourceModel.Id.ToString(),
                request, _cts.Token);
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
        }
        finally
        {
            ShowEpisodeSearchSpinner = false;
        }

        // Reached only when a cancellation was caught.
        return null;
    }

    private void ValidateAuthZ(bool state)
    {
        // The bool argument is not read; every emission reloads all four flags from the
        // authorization service.
        IsVisible = _authZService.AllowSearch;
        _allowExport = _authZService.AllowMediaExport;
        AllowOverrideMasking = _authZService.AllowOverrideMasking;
        IsLicensed = _authZService.LicAllowEpisodeSearch;
    }

    public override void ChangePlayerState(bool isActivated)
    {
        MuseumSearchResultsVm?.ChangePlayerState(isActivated);
    }

    public override void Dispose()
    {
        // Logout runs the full teardown before the authZ subscription ends.
        base.Dispose();
        Logout();
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;

        _museumSearchCanvasVm = null;
        MuseumSearchResultsVm?.Dispose();

        _authZSubscription?.Dispose();
    }

    public override void Initialize()
    {
        Header = ResourceKeys.MuseumSearch;
        IconKey = IconKeys.MuseumSearch;
        Order = 2;
    }

    /// <summary>
    /// Fire-and-forget audit entry under the category registered in the constructor; only
    /// cancellation exceptions are caught.
    /// </summary>
    public override async void LogClick()
    {
        try
        {
            await _auditLogger.Log("Search_Museum", "Museum_Search", "Click",
                "Clicked to: museum");
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
        }
    }

    public override void Logout()
    {
        ExecuteReturnToSearchCommand();
        MuseumSearchCanvasVm = null;
        ShowSearchQueryWindow = false;
        ShowSelectionPopup = false;
        ShowSettingPopup = false;
        SearchControlVm.Reset();
        ResourceModel = null;
        MaskOn = false;
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
        var mode = navigationContext?.Uri?.OriginalString;
        // Navigating to this same search type leaves the player active and skips the base
        // handling.
        if (mode != SearchType)
        {
            ChangePlayerState(false);
            base.OnNavigatedFrom(navigationContext);
        }
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        Initialize();
        ChangePlayerState(true);
        LogClick();
        Load(navigationContext);
        base.OnNavigatedTo(navigationContext);
    }

    public override void Reset()
    {
        // Unlike Logout, this keeps ResourceModel and MaskOn.
        ExecuteReturnToSearchCommand();
        ShowSearchQueryWindow = false;
        ShowSelectionPopup = false;
        ShowSettingPopup = false;
        MuseumSearchCanvasVm = null;
        SearchControlVm.Reset();
    }
}

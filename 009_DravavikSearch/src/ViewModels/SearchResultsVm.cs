/*
 * Holds the results of a recording search as thumbnail tiles and plays the clip of the tile the
 * user selects in a floating player. When playback is allowed, selecting a tile builds a new video
 * view model for the current ResourceModel. It configures that model at the tile's time, clears
 * its search-specific commands and hands it to FloatingResourceVmScreen. Ticking tiles for export
 * re-evaluates ExportCommand, which passes the ticked tiles' time ranges to the export service and
 * opens its dialog. The collection present at construction is registered with a lock for
 * cross-thread binding, and Reset and Dispose release each tile before dropping it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation.Regions;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Module;

namespace Dravavik.Search.ViewModels
{
    public class SearchResultsVm : LocaleVm
    {
        public int Count;
        /// <summary>
        /// Gates whether selecting a tile starts a clip; Reset sets it back to false, so the owner
        /// must set it again after each reset before a selection plays video.
        /// </summary>
        public bool IsMediaPlaybackAllowed;
        private const string RecordingDateTimeFormat = "yyyyMMddTHHmmss.ffffZ";
        private readonly IExportService _exportService;
        private readonly ISystemLogger _logger;
        private DelegateCommand _showExportDialog;
        private DelegateCommand _thumbnailCheckedCommand;
        private bool _allowExport;
        private bool _episodeSearchInProgress;
        private FloatingResourceVm _floatingResourceVmScreen;
        private DateTime _from;
        private bool _maskOn;
        private DelegateCommand _nextResultsCommand;
        private ResourceModel _resourceModel;
        private string _searchResultMessage;
        private ThumbnailDetailsModel _selectedThumbnail;
        private bool _showExportButtonAndSearchResultMessage;
        private DateTime _to;

        /// <summary>
        /// Lock handed to WPF in the constructor so bindings and the code changing Thumbnails
        /// synchronize on the same object.
        /// </summary>
        private readonly object _objLock = new();
        private ObservableCollection<ThumbnailDetailsModel> _thumbnails = [];

        public SearchResultsVm(ILocaleService localeService)
        {
            _localeService = localeService;
            _logger = _loggerFactory.GetSystemLogger(Modules.SearchModule);
            // Registers the collection instance that exists at construction, letting WPF bind it
            // while items are changed from non-UI threads.
            BindingOperations.EnableCollectionSynchronization(Thumbnails, _objLock);
            _exportService = ContainerLocator.Container.Resolve<IExportService>();
            ContainerLocator.Container.Resolve<IConfigService>();
            // Sets AllowExport again each time the authorization stream emits.
            _ = GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        public bool AllowExport
        {
            get => _allowExport;
            set => SetProperty(ref _allowExport, value);
        }

        public bool EpisodeSearchInProgress
        {
            get => _episodeSearchInProgress;
            set
            {
                SetProperty(ref _episodeSearchInProgress, value);
                // Ending an episode search drops the next-results command, so a bound "more
                // results" control has no command while no search runs.
                if (!value) NextResultsCommand = null;
            }
        }

        public FloatingResourceVm FloatingResourceVmScreen
        {
            get => _floatingResourceVmScreen;
            set => SetProperty(ref _floatingResourceVmScreen, value);
        }

        public DateTime From
        {
            get => _from;
            set => SetProperty(ref _from, value);
        }

        /// <summary>
        /// Read through ResourceModel; null while no ResourceModel is set.
        /// </summary>
        public MaskData[] MaskData => ResourceModel?.Masks;

        public bool MaskOn
        {
            get => _maskOn;
            // MaskStatusChanged runs only when the value actually changes, pushing the new state
            // to the current video player.
            set => SetProperty(ref _maskOn, value, MaskStatusChanged);
        }

        public DelegateCommand NextResultsCommand
        {
            get => _nextResultsCommand;
            set => SetProperty(ref _nextResultsCommand, value);
        }

        public ResourceModel ResourceModel
        {
            get => _resourceModel;
            set => SetProperty(ref _resourceModel, value);
        }

        public DelegateCommand ReturnToSearchCommand { get; set; }

        public string SearchResultMessage
        {
            get => _searchResultMessage;
            set => SetProperty(ref _searchResultMessage, value);
        }

        public ThumbnailDetailsModel SelectedThumbnail
        {
            get => _selectedThumbnail;
            set
            {
                // The old selection is captured before SetProperty overwrites it, so a clip starts
                // only on a real change to a non-null tile; reselecting the same tile or clearing
                // the selection, as Unload does, starts nothing.
                var selectedThumbnail = _selectedThumbnail;
                SetProperty(ref _selectedThumbnail, value);
                if (value != null && IsMediaPlaybackAllowed && selectedThumbnail != _selectedThumbnail)
                {
                    GetVideoClip(value);
                }
            }
        }

        public bool ShowExportButtonAndSearchResultMessage
        {
            get => _showExportButtonAndSearchResultMessage;
            set => SetProperty(ref _showExportButtonAndSearchResultMessage, value);
        }

        public ObservableCollection<ThumbnailDetailsModel> Thumbnails
        {
            get => _thumbnails;
            set => SetProperty(ref _thumbnails, value);
        }

        public DateTime To
        {
            get => _to;
            set => SetProperty(ref _to, value);
        }

        public DelegateCommand ExportCommand
        {
            get
            {
                // Created once on first access; its can-execute reads the ticked tiles, so it
                // stays current only through RaiseCanExecuteChanged from ThumbnailCheckedCommand.
                return _showExportDialog ?? (_showExportDialog = new DelegateCommand(ExecuteShowExportDialog,
                           CanExecuteExportCommand));
            }
        }

        public DelegateCommand ThumbnailCheckedCommand
        {
            get
            {
                return _thumbnailCheckedCommand ??
                       (_thumbnailCheckedCommand = new DelegateCommand(ExecuteThumbnailCheckedCommand));
            }
        }

        public void ChangePlayerState(bool isActivated)
        {
            // Only a video player receives the state; with no floating screen or a non-video
            // resource the call does nothing.
            if (FloatingResourceVmScreen?.ResourceVm is VideoResourceVm vm)
            {
                vm.ChangePlayerState(isActivated);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            FloatingResourceVmScreen?.Dispose();
            // Disposing each tile also ends its culture subscription.
            foreach (var thumbnail in Thumbnails) thumbnail.Dispose();
        }

        public void Reset()
        {
            // Releases the current tiles, swaps in an empty collection and turns playback off; the
            // floating player and the selection are left as they are.
            foreach (var thumbnail in Thumbnails) thumbnail.Dispose();
            Thumbnails = [];
            IsMediaPlaybackAllowed = false;
        }

        public void Unload()
        {
            // The player is reset before the selection is cleared; because the setter ignores
            // null, no new clip starts.
            FloatingResourceVmScreen?.Reset();
            SelectedThumbnail = null;
        }

        private async Task AddExistingResourcesToExportList()
        {
            // With no tile ticked it returns before touching the export service, so no dialog
            // opens. Two ticked tiles give two entries, each spanning that tile's Time to EndTime
            // on the same resource.
            var thumbnails = Thumbnails?.Where(v => v.IsExportChecked).ToList();
            if (thumbnails == null || !thumbnails.Any())
            {
                return;
            }

            var viewModels = thumbnails.Select(v => new ExportResourceVm
            {
                IsDateRangeEditable = false,
                ResourceModel = ResourceModel,
                StartTime = v.Time,
                EndTime = v.EndTime,
                IconKey = ResourceModel.GetResourceKey(),
            }).ToArray();
            _exportService.AddResources(viewModels);
            await _exportService.ShowExportDialog();
        }

        private bool CanExecuteExportCommand()
        {
            // True only with at least one ticked tile; a null Thumbnails makes the comparison
            // null, which counts as false.
            return Thumbnails?.Where(v => v.IsExportChecked).ToList().Count > 0;
        }

        private async void ExecuteShowExportDialog()
        {
            // Any failure while adding resources or showing the dialog is discarded here, since
            // this async void handler has no caller to receive it.
            try
            {
                await AddExistingResourcesToExportList();
            }
            catch (Exception)
            {
                // ignored;
            }
        }

        private void ExecuteThumbnailCheckedCommand()
        {
            // Each tick change re-queries CanExecuteExportCommand, so export enables as soon as
            // one tile is ticked and disables when none is.
            ExportCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Started without awaiting from the SelectedThumbnail setter; only cancellation exceptions
        /// are swallowed, and any other exception escapes this async void method.
        /// </summary>
        private async void GetVideoClip(ThumbnailDetailsModel thumbnailDetails)
        {
            try
            {
                FloatingResourceVmScreen?.Reset();

                // Built from the search's ResourceModel; a resource that yields no VideoResourceVm
                // plays nothing.
                var resourceVM = ResourceHelper.GetResourceVm(ResourceModel, _logger);
                if (resourceVM is VideoResourceVm videoResourceVM)
                {
                    videoResourceVM.SuppressVisitor = true;
                    // The mask state is captured before the await: masks show only when the
                    // resource has masks and MaskOn was set when the tile was selected.
                    var maskFlag = videoResourceVM.ResourceModel?.Masks?.Any() == true && MaskOn;
                    UIModel uiArg = await videoResourceVM.ConfigureModelForRecording(thumbnailDetails.Time);
                    // A newer selection took the player meanwhile: this clip's player is dropped.
                    if (thumbnailDetails != SelectedThumbnail)
                    {
                        videoResourceVM.Dispose();
                        return;
                    }
                    // When the configured model has no mask info, only ShowMask carries the flag.
                    if (uiArg?.MasksInfo != null)
                    {
                        uiArg.MasksInfo.MaskFlag = maskFlag;
                    }

                    videoResourceVM.UIModel = uiArg;
                    // These commands are nulled so the result player offers no search, PTZ, 360,
                    // playback-mode, info, mask or configuration actions; it plays recorded video
                    // at normal speed.
                    videoResourceVM.ShowSearchButtonsCommand = null;
                    videoResourceVM.PtzZoomOutCommand = null;
                    videoResourceVM.Camera360DisplayViewCommand = null;
                    videoResourceVM.Camera360PresetsCommand = null;
                    videoResourceVM.PtzZoomInCommand = null;
                    videoResourceVM.PtzPresetsCommand = null;
                    videoResourceVM.PlaybackModeCommand = null;
                    videoResourceVM.ShowVideoInfoCommand = null;
                    videoResourceVM.ShowMasksCommand = null;
                    videoResourceVM.ConfigurationCommand = null;
                    videoResourceVM.ShowMask = maskFlag;
                    videoResourceVM.PlayerSpeed = 1;
                    videoResourceVM.IsLive = false;

                    // The player is activated before being attached. An existing floating screen
                    // is reused by swapping its resource; otherwise one is created on the first
                    // selection.
                    videoResourceVM.Activate();
                    if (FloatingResourceVmScreen != null)
                    {
                        FloatingResourceVmScreen.ResourceVm = videoResourceVM;
                    }
                    else
                    {
                        FloatingResourceVmScreen = new FloatingResourceVm(videoResourceVM);
                    }

                    // The bookmark is applied last, after the player is attached, from the same
                    // configured model.
                    await videoResourceVM.ApplyBookmark(uiArg);
                }
            }
            catch (TaskCanceledException)
            {
                // ignored;
            }
            catch (OperationCanceledException)
            {
                // ignored;
            }
        }

        private void MaskStatusChanged()
        {
            // No player, or a non-video resource, means the setting is not applied anywhere.
            if (FloatingResourceVmScreen?.ResourceVm is VideoResourceVm vm)
            {
                vm.ApplyMaskSetting(_maskOn);
            }
        }

        private void ValidateAuthZ(bool state)
        {
            // The pushed state is ignored; the flag is re-read from the authorization service on
            // every emission.
            AllowExport = _authZService.AllowMediaExport;
        }
    }

    /// <summary>
    /// One result tile with its time range, export tick, junction flags and commands. It listens
    /// for culture changes to refresh its formatted times and must be disposed to stop listening.
    /// </summary>
    public class ThumbnailDetailsModel : LocaleVm
    {
        private bool _isExportChecked;
        private bool _isLastTile;
        private bool _isStartTime;
        private Helpers.Junction _left;
        private Helpers.Junction _right;
        private IDisposable _cultureSubscription;

        public ThumbnailDetailsModel()
        {
            // On each culture change it waits 300 ms, then re-raises both format properties so
            // bound timestamps reformat; errors inside the handler are swallowed.
            _cultureSubscription = _localeService.CultureInfoStream.Subscribe(async _ =>
            {
                try
                {
                    await Task.Delay(300);
                    RaisePropertyChanged(nameof(DateTimeFormat));
                    RaisePropertyChanged(nameof(DateTimeFormatInMilliSec));
                }
                catch (Exception)
                {
                    // ignored;
                }
            });
        }

        public override void Dispose()
        {
            // Ending the subscription first stops further format refreshes for a tile being
            // released.
            _cultureSubscription?.Dispose();
            base.Dispose();
        }

        public bool CanShowEpisodeDuration { get; set; }

        public bool CanShowExportCheckBox { get; set; }

        public override string DateTimeFormat => $"{SystemDateFormat} {SystemTimeFormat}.fff";

        /// <summary>
        /// With durations shown, the pattern ends "h:mm:ss" with no milliseconds or AM/PM;
        /// otherwise it ends "h:mm:ss.fff tt".
        /// </summary>
        public string DateTimeFormatInMilliSec => $"{SystemDateFormat} h:mm:ss{MilliSec}";

        public DateTime EndTime { get; set; }

        public string EpisodeDuration
        {
            get
            {
                // The unit is chosen from the Hours and Minutes components, not from the totals.
                // 90 minutes gives Hours 1, so "( 1.5 h.)". 2 min 30 s gives "( 2.5 m.)". Exactly
                // 24 h has both components zero and gives "( 86400 s.)".
                var duration = EndTime - Time;
                if (duration.Hours > 0)
                    return $"( {Math.Round(duration.TotalHours, 1, MidpointRounding.AwayFromZero)} h.)";
                if (duration.Minutes > 0)
                    return $"( {Math.Round(duration.TotalMinutes, 1, MidpointRounding.AwayFromZero)} m.)";
                return $"( {Math.Round(duration.TotalSeconds, 1, MidpointRounding.AwayFromZero)} s.)";
            }
        }

        public int Index { get; set; }

        public bool IsExportChecked
        {
            get => _isExportChecked;
            set => SetProperty(ref _isExportChecked, value);
        }

        public bool IsLastTile
        {
            get => _isLastTile;
            set => SetProperty(ref _isLastTile, value);
        }

        public bool IsStartTime
        {
            get => _isStartTime;
            set => SetProperty(ref _isStartTime, value);
        }

        public Helpers.Junction Left
        {
            get => _left;
            set => SetProperty(ref _left, value);
        }

        public Helpers.Junction Right
        {
            get => _right;
            set => SetProperty(ref _right, value);
        }

        public DelegateCommand<ThumbnailDetailsModel> ShowDetailedViewCommand { get; set; }

        public DelegateCommand ThumbnailCheckedCommand { get; set; }

        public DateTime Time { get; set; }

        public string Uri { get; set; }

        /// <summary>
        /// Empty when episode durations are shown, which drops milliseconds and the AM/PM
        /// designator from DateTimeFormatInMilliSec.
        /// </summary>
        private string MilliSec => CanShowEpisodeDuration ? "" : ".fff tt";
    }
}

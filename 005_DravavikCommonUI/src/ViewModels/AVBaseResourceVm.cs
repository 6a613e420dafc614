/*
 * Serves as the base view model for audio and video tiles: it builds the UIModel a player
 * receives, either live or recorded from a time, and shares tile state with synced tiles over the
 * data fabric. The constructor subscribes to authorization changes, Build resolves services, loads
 * the speed arrays and wires commands, and Activate then plays a host-given model or the live one.
 * Setting UIModel calls OnUIModelChanged, which calls Play once IsReady. Recorded playback goes
 * from stream lookup through section lookup to a subclass's GetUiModel. Loop, zoom, drag and
 * current-time changes go out as minor updates on _currentStateModel, which keep its version,
 * while a full NotifySyncState rebuilds the model and raises the version.
 */
using Prism.Commands;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.Model;

namespace Dravavik.Common.UI.ViewModels
{
    public class AVBaseResourceVm : ResourceVm
    {
        #region Fields

        /// <summary>
        /// Starts true, so the header shows until a host turns it off.
        /// </summary>
        private bool _showHeader = true;
        /// <summary>
        /// Static, so every tile shares these; each Build overwrites both from app settings, and
        /// they stay null until the first Build.
        /// </summary>
        protected static double[] FastSpeeds;
        protected static double[] SlowSpeeds;
        /// <summary>
        /// Resolved from the Prism container when the tile is created, so the container must be
        /// ready before any tile is constructed.
        /// </summary>
        protected IPlayerService _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
        /// <summary>
        /// Starts empty; GetRecordingStream asks RefreshRecordingStreams for streams while it is
        /// null or empty, and UpdateRecordingStreamList replaces it.
        /// </summary>
        protected List<RecordingStream> _recordingStreamList = new List<RecordingStream>();
        /// <summary>
        /// Kept so Dispose can end the authorization subscription.
        /// </summary>
        private IDisposable _authZSubscription;

	    #endregion

        #region Constructor
        public AVBaseResourceVm()
        {
            // Gives each tile its own session key, which Play, the live model and sync calls pass
            // on.
            SessionId = UniqueID.ToString();
            // As on the door tile, each emission re-reads AllowConfiguration from the service.
            _authZSubscription = GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        private void ValidateAuthZ(bool state)
        {
            // The emitted flag is ignored; the value is read from _authZService each time.
            AllowConfiguration = _authZService.AllowConfiguration;
        }

        public override void Dispose()
        {
            // The subscription ends first, so ValidateAuthZ is not called during or after base
            // disposal.
            _authZSubscription.Dispose();
            base.Dispose();
        }
        #endregion

        #region Properties

        private DateTime _currentTime;
        public DateTime CurrentTime
        {
            get
            {
                return _currentTime;
            }
            set
            {
                // DateTime.MinValue is stored as 1 Jan 1900 midnight instead. OnCurrentTimeChanged
                // runs only when the stored value actually changes, as Prism's SetProperty does.
                if (value == DateTime.MinValue)
                {
                    value = new DateTime(1900, 1, 1, 0, 0, 0);
                }
                SetProperty(ref _currentTime, value, OnCurrentTimeChanged);
            }
        }
       
        private DragInfo _dragInfo;
        public DragInfo DragInfo
        {
            get { return _dragInfo; }
            set { SetProperty(ref _dragInfo, value); }
        }

        private bool? _enableDigitalAuthentication;
        public bool? EnableDigitalAuthentication
        {
            get => _enableDigitalAuthentication;
            // OnDigitalAuthStatusChanged runs only on a real change; null is a distinct third
            // state.
            set => SetProperty(ref _enableDigitalAuthentication, value, OnDigitalAuthStatusChanged);
        }

		public ICommand FirstRunCommand { get; set; }

        private bool _hasGap;
        public bool HasGap
        {
            get => _hasGap;
            set => SetProperty(ref _hasGap, value);
        }

        private bool _isCurrent;
        public bool IsCurrent
        {
            get => _isCurrent;
            set => SetProperty(ref _isCurrent, value);
        }

        private bool _isLive;
        public bool IsLive
        {
            get => _isLive;
            set => SetProperty(ref _isLive, value);
        }
        private bool _isOnLoopMode;
        public bool IsOnLoopMode
        {
            get => _isOnLoopMode;
            set => SetProperty(ref _isOnLoopMode, value);
        }
        /// <summary>
        /// Nullable; PlaybackModeCommand treats null as false, so the first toggle sets true.
        /// </summary>
        private bool? _isOnPlaybackMode;
        public bool? IsOnPlaybackMode
        {
            get => _isOnPlaybackMode;
            set => SetProperty(ref _isOnPlaybackMode, value);
        }
        private bool _isOnSlowSpeed;
        public bool IsOnSlowSpeed
        {
            get => _isOnSlowSpeed;
            set => SetProperty(ref _isOnSlowSpeed, value);
        }

        private LoopInfo _loopInfo;
        public LoopInfo LoopInfo
        {
            get { return _loopInfo; }
            set
            {
                // After this call _loopInfo equals value, so the test below passes for any
                // non-null value and fails only when null is set.
                SetProperty(ref _loopInfo, value);
                if (!(_loopInfo == null && value == null) && !_suppressStateNotification)
                {
                    // Sent to the sync group only when sync is on and _suppressStateNotification
                    // is false.
                    if (DataFabric?.IsSyncModeOn ?? false)
                    {
                        NotifyLoopStateChange();
                    }
                }

                // The hook and the event run on every set, even when the value is unchanged, and
                // the event is skipped once the tile is disposed.
                OnVmdcLoopInfoChanged();
                if (!IsDisposed)
                {
                    LoopInfoChanged?.Invoke(value, this);
                }
            }
        }

        private DelegateCommand _maskUnMaskVideoCommand;
        /// <summary>
        /// Each command is created on first read and reused for the life of the tile.
        /// </summary>
        public DelegateCommand MaskUnMaskVideoCommand =>
            _maskUnMaskVideoCommand ?? (_maskUnMaskVideoCommand = new DelegateCommand(ExecuteMaskUnMaskVideoCommand));

        private double _playerSpeed;
        public double PlayerSpeed
        {
            get { return _playerSpeed; }
            set { SetProperty(ref _playerSpeed, value); }
        }

        private DelegateCommand<string> _playFromTimeCommand;
        public DelegateCommand<string> PlayFromTimeCommand =>
            _playFromTimeCommand ?? (_playFromTimeCommand = new DelegateCommand<string>(ExecutePlayFromTimeCommand));

        public ICommand RequestRecordingSectionsCommand { get; set; }

        private bool _showZoomInterval;
        public bool ShowZoomInterval
        {
            get => _showZoomInterval;
            set => SetProperty(ref _showZoomInterval, value);
        }

        private DelegateCommand _stopVideoCommand;
        public DelegateCommand StopVideoCommand =>
            _stopVideoCommand ?? (_stopVideoCommand = new DelegateCommand(ExecuteStopVideoCommand));

        private DelegateCommand _switchToLiveCommand;
        public DelegateCommand SwitchToLiveCommand =>
            _switchToLiveCommand ?? (_switchToLiveCommand = new DelegateCommand(ExecuteSwitchToLiveCommand));

        private int _timeLineZoomFactor;
        public int TimeLineZoomFactor
        {
            get => _timeLineZoomFactor;
            set => SetProperty(ref _timeLineZoomFactor, value, () =>
                {
                    // The display interval is recomputed even when notifications are suppressed;
                    // only the sync message is skipped.
                    TimeLineZoomInterval = TimeLineHelper.GetTimeLineInterval(_timeLineZoomFactor).DisplayZoomInterval;
                    if (_suppressStateNotification)
                    {
                        return;
                    }
                    if (DataFabric?.IsSyncModeOn ?? false)
                    {
                        NotifyTimelineZoomFactorChange();
                    }
                });
        }

        private string _timeLineZoomInterval;
        public string TimeLineZoomInterval
        {
            get => _timeLineZoomInterval;
            set => SetProperty(ref _timeLineZoomInterval, value);
        }

        public bool ShowHeader
        {
            get => _showHeader;
            set => SetProperty(ref _showHeader, value);
        }

        /// <summary>
        /// Hosts that show the tile in a restricted place (alarm details, search results) set these
        /// to false, or the option commands to null, which hides their buttons.
        /// </summary>
        private bool _canShowCameraOptions = true;
        public bool CanShowCameraOptions { get => _canShowCameraOptions; set => SetProperty(ref _canShowCameraOptions, value); }

        private bool _canTogglePlaybackMode = true;
        public bool CanTogglePlaybackMode { get => _canTogglePlaybackMode; set => SetProperty(ref _canTogglePlaybackMode, value); }

        private ICommand _configurationCommand;
        public ICommand ConfigurationCommand { get => _configurationCommand; set => SetProperty(ref _configurationCommand, value); }

        private ICommand _playbackModeCommand;
        public ICommand PlaybackModeCommand { get => _playbackModeCommand; set => SetProperty(ref _playbackModeCommand, value); }

        /// <summary>
        /// Notifies loop info changes of the resource.
        /// </summary>
        public event Action<LoopInfo, AVBaseResourceVm> LoopInfoChanged;

        /// <summary>
        /// Protected so subclasses can change the model's contents without raising a UIModel
        /// change, as ExecuteRequestRecordingSections does.
        /// </summary>
        protected UIModel _uiModel;

        public UIModel UIModel
        {
            get { return _uiModel; }
            // A new model starts playback through OnUIModelChanged.
            set { SetProperty(ref _uiModel, value, OnUIModelChanged); }
        }

        protected IAVStrategyVisitor _aVStrategyVisitor;
        protected IResourceService _resourceService;
        /// <summary>
        /// When true, loop and zoom changes are not sent to the sync group; this class only reads
        /// it.
        /// </summary>
        protected bool _suppressStateNotification;
        protected IAppSettingsProvider _appSettingsProvider;
	    /// <summary>
	    /// Gates ExecuteRequestRecordingSections; Build sets it to true.
	    /// </summary>
	    protected bool _canShowRecordingLine;

        #endregion

        #region Public methods

        public void AcceptVisitor(IAVStrategyVisitor videoStrategyVisitor)
        {
            // Only stores the visitor; this class does not call it.
            this._aVStrategyVisitor = videoStrategyVisitor;
        }

        public override void Build()
        {
            // Base build runs first so later steps can rely on what it sets up.
            base.Build();
            RequestRecordingSectionsCommand = new DelegateCommand<RecordingInfo>(ExecuteRequestRecordingSections);
            _appSettingsProvider = ContainerLocator.Container.Resolve<IAppSettingsProvider>();
            // Must follow the settings provider's resolution, since it reads AppSettings from it.
            SetSpeedRange();
            _resourceService = Resolve<IResourceService>();
            _canShowRecordingLine = true;
            // Defaults to the base navigation command; hosts may replace it or set null to hide
            // the button.
            ConfigurationCommand = NavigateToConfigurationCommand;
            // Flips playback mode, with null counting as false.
            PlaybackModeCommand = new DelegateCommand(() => IsOnPlaybackMode = !(IsOnPlaybackMode ?? false));
        }

        /// <summary>
        /// Plays the model a host gave the tile, else the source's live stream.
        /// </summary>
        public override async void Activate()
        {
            base.Activate();
            // A model set by a host plays at once; otherwise the live model is assigned and plays
            // through OnUIModelChanged when ready.
            if (UIModel != null)
            {
                Play();
                return;
            }
            UIModel = await ConfigureModelForRecordingLive();
        }

        /// <summary>
        /// No-op hook for subclasses.
        /// </summary>
        public virtual void ChangePlayerState(bool isActivated) { }

        /// <summary>
        /// To Configures the model for recording.
        /// </summary>
        /// <param name="recStartTime">The recording start time.</param>
        /// <param name="isForward"></param>
        /// <param name="isFlexibleOnTime"></param>
        /// <param name="rangeFrom"></param>
        /// <param name="rangeTo"></param>
        /// <param name="ignoreRecordingSections"></param>
        /// <returns></returns>
        public virtual async Task<UIModel> ConfigureModelForRecording(DateTime recStartTime, bool isForward = true, 
            bool isFlexibleOnTime = true, DateTime? rangeFrom = null, DateTime? rangeTo = null, bool ignoreRecordingSections = false)
        {
            // First lookup finds a stream around the requested time; with none, there is nothing
            // to play and null is returned.
            var recordingStream = await GetRecordingStream(recStartTime, isForward, isFlexibleOnTime, rangeFrom, rangeTo);
            if (recordingStream == null)
            {
                return null;
            }

            // The remaining steps compare times in UTC.
            var availableStartTime = recStartTime.ToUniversalTime();
            // Going forward, a time outside the stream is moved inside it.
            if (isForward)
            {
                if (availableStartTime < recordingStream.StartTime || availableStartTime > recordingStream.EndTime)
                {
                    // Resources other than audio and video, except microphones without live mode,
                    // start at the stream's start.
                    if (!(ResourceModel?.ResourceType is ResourceType.Audio or ResourceType.Video) &&
                        (ResourceModel == null || ResourceModel.AllowLiveMode || ResourceModel.ResourceType != ResourceType.Microphone))
                    {
                        availableStartTime = recordingStream.StartTime;
                    }
                    else
                    {
                        // Audio, video and microphones without live mode start five minutes before
                        // the end, but never before the start. Example: a stream from 10:00 to
                        // 11:00 gives 10:55; one from 10:00 to 10:03 gives 10:00.
                        DateTime adjustment = recordingStream.EndTime.AddMinutes(-5);
                        availableStartTime = adjustment >= recordingStream.StartTime ? adjustment : recordingStream.StartTime;
                    }
                }
            }
            else if (availableStartTime < recordingStream.StartTime || availableStartTime > recordingStream.EndTime)
            {
                // Going backward, a time outside the stream is moved to its end.
                availableStartTime = recordingStream.EndTime;
            }

            // get rec sections based on available time passed and the interval passed.
            var recSections = await _resourceService.GetRecordingSections(ResourceModel.Id.ToString(), availableStartTime.AddMinutes(12),
                availableStartTime.AddMinutes(-6), .86);
            // get time from rec sections.
            var recordingStartTime = _resourceService.GetRecordingCursorStartTime(recSections,
                availableStartTime, isForward);
            if (recordingStartTime == null)
            {
                // With no usable section the call fails, unless the caller asked to ignore
                // sections, which keeps the clamped time.
                if (!ignoreRecordingSections)
                {
                    return null;
                }

                recordingStartTime = availableStartTime;
            }

            // The stream is looked up again because the cursor time may fall in another stream;
            // the base GetUiModel returns null, so a subclass must build the model.
            recordingStream = await GetRecordingStream(recordingStartTime.GetValueOrDefault(), isForward, isFlexibleOnTime, rangeFrom, rangeTo);
            return recordingStream == null ? null : GetUiModel(recordingStream, recordingStartTime.GetValueOrDefault(), recSections, isForward);
        }

        /// <summary>
        /// The live stream of the source.
        /// </summary>
        public virtual Task<UIModel> ConfigureModelForRecordingLive(CancellationToken token = default)
        {
            // Marks the tile live as a side effect; the task is already complete when returned.
            IsLive = true;
            return Task.FromResult(new UIModel { PlayerState = PlayerStates.PlayLive, SessionId = SessionId, ResourceId = ResourceModel?.Id ?? Guid.Empty, Speed = 1 });
        }

        public override ExportResourceVm GetExportableVm() => ExportableResource(ResourceModel);

        public override async Task AwaitContentLoad()
        {
            //awaiting the first run task ... this has a timeout of 5 seconds
            await Task.WhenAny(_firstRunTask.Task, Task.Delay(5000));
        }

        /// <summary>
        /// Turns every time section of every recording section into a local-time RecordingInfo, in
        /// input order; null or empty input gives an empty list.
        /// </summary>
        public List<RecordingInfo> GetRecordingInfo(List<RecordingSection> recSections)
        {
            var result = new List<RecordingInfo>();
            RecordingInfo latestRecordingInfo = null;
            if (recSections?.Count > 0)
            {
                foreach (var section in recSections)
                {
                    if (section.RecordingTimeSections?.Count > 0)
                    {
                        foreach (var recordingTimeSection in section.RecordingTimeSections)
                        {
                            var newInfo = new RecordingInfo
                            {
                                StartTime = recordingTimeSection.StartTime.ToLocalTime(),
                                EndTime = recordingTimeSection.EndTime.ToLocalTime()
                            };
                            // Tracks the entry with the latest end; on ties the first one is kept.
                            if (latestRecordingInfo == null)
                            {
                                latestRecordingInfo = newInfo;
                            }
                            else if(latestRecordingInfo.EndTime < newInfo.EndTime)
                            {
                                latestRecordingInfo = newInfo;
                            }
                            result.Add(newInfo);
                        }
                    }
                }
            }

            if (latestRecordingInfo != null)
            {
                // If that end is under 25 seconds before the adjusted now, it is stretched to now;
                // this edits the same object held in the result. Example: now 10:00:30 and end
                // 10:00:10 gives 20 s, so the end becomes 10:00:30. An end after now gives a
                // negative gap and is also set to now.
                if (ExtensionMethods.AdjustedNow(DateTime.Now).Subtract(latestRecordingInfo.EndTime) < TimeSpan.FromSeconds(25))
                {
                    //this value might be just off by a few seconds
                    latestRecordingInfo.EndTime = ExtensionMethods.AdjustedNow(DateTime.Now);
                }
            }

            return result;
        }


        public override void NotifySyncState(bool minorUpdate = false, bool setActive = false, bool notifyState = false)
        {
            //here return when disposable is null,
            //because in secondary grid layout ,secondary primary instance are shared
            //which cause issue outside the outlined code
            if (_stateDisposable == null && !_syncRequested)
            {
                // The first call while no state subscription exists only records the request;
                // later calls go through.
                _syncRequested = true;
                return;
            }

            if (setActive)
            {
                // Tells the player service this tile is the active one, passing its current time
                // in UTC in a fixed text format and the fabric's group id.
                _playerService.NotifySyncActive(SessionId, CurrentTime.ToUniversalTime().ToString(@"yyyyMMddTHHmmss.ffffZ"), DataFabric.GroupId);
            }

            if (notifyState)
            {
                // Requires UIModel to be set when notifyState is true.
                NotifySyncStateToPlayer(UIModel.PlayerState);
            }

            var version = (_currentStateModel?.Version ?? 0);
            // A full update raises the version and rebuilds the model from this tile's state; a
            // minor update keeps both. Example: version 3 sends 4 on a full update and 3 on a
            // minor one; with no model yet a full update sends 1.
            var updatedVersion = (!minorUpdate) ? version + 1 : version;

            if (!minorUpdate)
            {
                _currentStateModel = AVSyncModel.GetSyncStateModel(this);
            }

            if (_currentStateModel != null)
            {
                _currentStateModel.Version = updatedVersion;
            }
            NotifyDataFabricAction(new FabricContent
            {
                SenderId = UniqueID.ToString(),
                Content = _currentStateModel
            });
        }

        /// <summary>
        /// No-op hook, called when CurrentTime changes.
        /// </summary>
        public virtual void OnCurrentTimeChanged() { }

        public virtual void OnUIModelChanged()
        {
            // A model set before the tile is ready is not played here; Activate plays it later.
            if (UIModel != null && IsReady)
            {
                Play();
            }
        }

        /// <summary>
        /// No-op hook for subclasses.
        /// </summary>
        public virtual void SwitchToLiveStream(StrategyType strategyType) { }

        /// <summary>
        /// Updates the recording stream list for the resource
        /// </summary>
        /// <param name="recordingStreams"></param>
        public void UpdateRecordingStreamList(List<RecordingStream> recordingStreams)
        {
            // Keeps the caller's list itself; a null or empty list makes the next lookup call
            // RefreshRecordingStreams.
            _recordingStreamList = recordingStreams;
        }

        /// <summary>
        /// No-op hook for subclasses.
        /// </summary>
        public virtual void Visit(StrategyModel strategyModel) { }
#endregion

#region Protected methods

        protected override void _resourceModel_OnStatusChange(object sender, string e)
        {
            base._resourceModel_OnStatusChange(sender, e);

            // Only the CanShowOnMap status changes the context menu; other statuses go only to the
            // base handler.
            if (e == "CanShowOnMap")
            {
                ReEvalContextMenu();
            }
        }

        protected void BreakIfDisposed(string when)
        {
            if (IsDisposed)
            {
               // The message names the step just finished, for example "After load" when when is
               // "load".
               throw new ObjectDisposedException($"After {when}");
            }
        }

        /// <summary>
        /// No-op hooks; subclasses supply the command behaviour.
        /// </summary>
        protected virtual void ExecuteMaskUnMaskVideoCommand() { }

        protected virtual void ExecutePlayFromTimeCommand(string playFromTime) { }

        protected virtual void ExecuteStopVideoCommand() { }

        /// <summary>
        /// A tile that plays a recording takes the live model again.
        /// </summary>
        protected virtual async void ExecuteSwitchToLiveCommand()
        {
            // The flags are reset before the model; if no model was ever set, only the flags
            // change.
            IsLive = true;
            IsOnPlaybackMode = false;
            IsOnLoopMode = false;
            PlayerSpeed = 1;
            if (UIModel == null) return;
            var model = await ConfigureModelForRecordingLive();
            // The live model is given the SwitchToLive state in place of PlayLive before being
            // assigned, which plays it through OnUIModelChanged when ready.
            model.PlayerState = PlayerStates.SwitchToLive;
            UIModel = model;
        }

        /// <summary>
        /// Creates a resourceVM that can be exported as an element.
        /// </summary>
        /// <param name="resourceModel"></param>
        /// <returns></returns>
        protected ExportResourceVm ExportableResource(ResourceModel resourceModel)
        {
            try
            {
                // With no better choice both ends are the adjusted now.
                var defaultRangeStart = ExtensionMethods.AdjustedNow(DateTime.Now);
                var defaultRangeEnd = ExtensionMethods.AdjustedNow(DateTime.Now);
                var snapDateTime = CurrentTime == DateTime.MinValue ? ExtensionMethods.AdjustedNow(DateTime.Now) : CurrentTime;
                if (IsOnLoopMode)
                {
                    // Loop mode exports exactly the loop's range.
                    defaultRangeStart = LoopInfo.StartTime;
                    defaultRangeEnd = LoopInfo.EndTime;
                }
                else if (UIModel?.PlayerMode == PlayerMode.Snapshot)
                {
                    // A snapshot exports the five minutes before the shown time.
                    defaultRangeStart = snapDateTime.AddMinutes(-5);
                    defaultRangeEnd = snapDateTime;
                }
                else if (snapDateTime > DateTime.MinValue && snapDateTime < DateTime.MaxValue)
                {
                    // Otherwise the range is five minutes each side of the current time. Example:
                    // 10:00 gives 9:55 to 10:05.
                    defaultRangeStart = snapDateTime.AddMinutes(-5);
                    defaultRangeEnd = snapDateTime.AddMinutes(5);
                }

                return new ExportResourceVm
                {
                    ResourceModel = resourceModel,
                    IconKey = IconKey,
                    StartTime = defaultRangeStart,
                    EndTime = defaultRangeEnd
                };
            }
            catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
            {
	            //Task cancelled. nothing to do on cancellation.
            }
            // Reached only after a cancellation exception; other exceptions reach the caller.
            return null;
        }

        /// <summary>
        /// Get recording stream based on rec start time
        /// </summary>
        /// <param name="recStartTime"></param>
        /// <param name="isForward"></param>
        /// <param name="isFlexibleOnTime"></param>
        /// <param name="rangeFrom"></param>
        /// <param name="rangeTo"></param>
        /// <returns></returns>
        protected virtual async Task<RecordingStream> GetRecordingStream(DateTime recStartTime, bool isForward = true, bool isFlexibleOnTime = true, 
            DateTime? rangeFrom = null, DateTime? rangeTo = null)
        {
            // A missing list is refreshed once; if it is still empty there is no stream.
            if (_recordingStreamList == null || !_recordingStreamList.Any())
            {
                await RefreshRecordingStreams();
            }

            if (_recordingStreamList == null || !_recordingStreamList.Any())
            {
                return null;
            }

            // An exact match for the time wins; only when there is none, and flexibility is
            // allowed, the next stream in the given direction within the optional range is used.
            var recordingStream = _resourceService.GetRecordingStreamByTime(_recordingStreamList, recStartTime);
            if (recordingStream == null && isFlexibleOnTime)
            {
                recordingStream = _resourceService.GetNextRecordingStreamByTime(_recordingStreamList,
                    recStartTime, isForward, rangeFrom, rangeTo);
            }

            return recordingStream;
        }

        /// <summary>
        /// Base returns null, so ConfigureModelForRecording yields null unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual UIModel GetUiModel(RecordingStream recordingStream, DateTime recordingStartTime,
            List<RecordingSection> recSections, bool isForward = true) { return null; }

        /// <summary>
        /// The recorded model from <paramref name="recordingStartTime"/> in the stream, without the
        /// stream info of the tile's kind.
        /// </summary>
        protected UIModel GetRecordingModel(RecordingStream recordingStream, DateTime recordingStartTime, List<RecordingSection> recSections) => new UIModel
        {
            PlayerState = PlayerStates.PlaySeekedRecording,
            PlayerMode = PlayerMode.Recording,
            SessionId = SessionId,
            ResourceId = ResourceModel?.Id ?? Guid.Empty,
            Speed = 1,
            SeekTime = recordingStartTime,
            RecordingStartTime = recordingStartTime.ToUniversalTime().ToString(Dravavik.Common.Services.ResourceService.RecDatetimeFormat),
            RecordingStream = recordingStream,
            RecordingUrl = _resourceService.GetRecordingStreamUri(recordingStream),
            RecordingSectionsInfo = GetRecordingInfo(recSections)
        };

        /// <summary>
        /// The minor-update senders each share one pattern: build the state model if none exists,
        /// attach a MinorUpdate holding just one change, and send it without a version increase.
        /// </summary>
        protected void NotifyGoToCurrentTime(bool isCurrent)
        {
            if (_currentStateModel == null)
            {
                _currentStateModel = AVSyncModel.GetSyncStateModel(this);
            }

            _currentStateModel.MinorUpdate = new AVSyncModel { IsCurrent = isCurrent };
            NotifySyncState(minorUpdate: true);
        }

        protected void NotifyLocationStateChange(DragInfo dragInfo)
        {
            if (_currentStateModel == null)
            {
                _currentStateModel = AVSyncModel.GetSyncStateModel(this);
            }

            _currentStateModel.MinorUpdate = new AVSyncModel { DragInfo = dragInfo };
            NotifySyncState(minorUpdate: true);
        }

        /// <summary>
        /// Base does nothing and reports false.
        /// </summary>
        protected virtual bool NotifySyncStateToPlayer(PlayerStates playerState)
        {
            return false;
        }

        /// <summary>
        /// Notifies that the timeline zoom interval has updated
        /// </summary>
        protected void NotifyTimelineZoomFactorChange()
        {
            if (_currentStateModel == null)
            {
                _currentStateModel = AVSyncModel.GetSyncStateModel(this);
            }

            // The zoom is written both into the full state and into the minor update, so later
            // full or minor sends agree.
            _currentStateModel.TimeLineZoomFactor = TimeLineZoomFactor;
            _currentStateModel.MinorUpdate = new AVSyncModel { TimeLineZoomFactor = TimeLineZoomFactor };

            // if this is a minor update, do not create the entire sync payload and instead just add this mini update.
            // Then send the current state with this minor update.
            NotifySyncState(minorUpdate: true);
        }

        protected virtual void OnDigitalAuthStatusChanged() {}
        protected virtual void OnVmdcLoopInfoChanged() {}

        protected override void ProcessDataFabric(FabricContent fabricContent)
        {
            // Incoming content replaces the local state; null content or content of another type
            // clears it, so the next minor update rebuilds it from this tile.
            _currentStateModel = fabricContent?.Content as AVSyncModel;
        }

        /// <summary>
        /// Applies a received minor update in a fixed order: zoom, loop, drag, then current time; a
        /// null syncModel is not handled.
        /// </summary>
        protected void ProcessMinorUpdate(AVSyncModel syncModel)
        {
            if (syncModel.MinorUpdate != null && syncModel.MinorUpdate.LoopInfo == null &&
                syncModel.MinorUpdate.DragInfo == null && !syncModel.MinorUpdate.IsCurrent)
            {
                // Applied only when the minor update carries no loop, drag or current-time change.
                TimeLineZoomFactor = syncModel.MinorUpdate.TimeLineZoomFactor;
            }

            if (syncModel.MinorUpdate?.LoopInfo != null)
            {
                // Loop and drag values are copied into new objects, so the tile never holds the
                // received instance. Setting LoopInfo may itself send a sync update unless
                // suppression is on.
                var loopInfo = new LoopInfo()
                {
                    StartTime = syncModel.MinorUpdate.LoopInfo.StartTime,
                    EndTime = syncModel.MinorUpdate.LoopInfo.EndTime
                };
                LoopInfo = loopInfo;
            }

            if (syncModel.MinorUpdate?.DragInfo != null)
            {
                var dragInfo = new DragInfo()
                {
                    StartTime = syncModel.MinorUpdate.DragInfo.StartTime,
                    EndTime = syncModel.MinorUpdate.DragInfo.EndTime
                };
                DragInfo = dragInfo;
            }

            if (syncModel.MinorUpdate?.IsCurrent ?? false)
            {
                //Reset before set to retrigger the dependent events.             
                if (IsCurrent)
                {
                    // Example: if IsCurrent is already true it goes false then true, giving two
                    // change notifications.
                    IsCurrent = false;
                }
                IsCurrent = true;
            }
        }

        protected override void ProcessSyncCommand(FabricContent fabricContent)
        {
            switch (fabricContent.PlayerAction)
            {
                case PlayerAction.SyncInitiated:                    
                    // Joins the group once per sync, and only when a session id exists.
                    if (!string.IsNullOrWhiteSpace(SessionId) && !_addedToGroup)
                    {
                        /** adding here cos the key to group the item exits only now
                               * when the sync is intiated */
                        AddToGroup();
                    }
                    break;
                case PlayerAction.SyncTerminated:
                    // Clearing both flags means the next sync joins the group again and its first
                    // NotifySyncState is again deferred.
                    _addedToGroup = false;
                    _syncRequested = false;
                    break;
            }
        }

        /// <summary>
        /// This method refreshes the recording stream list if it is not present already.
        /// </summary>
        protected virtual async Task RefreshRecordingStreams()
        {
            // The base version only yields and leaves the list unchanged; subclasses fill it.
            await Task.Yield();
        }

        /// <summary>
        /// Hands UIModel to the player under this tile's session; each tile plays it its own way.
        /// </summary>
        protected virtual void Play()
        {
            // Requires UIModel to be set; the base version only stamps this tile's session and
            // resource ids on the model.
            UIModel.SessionId = SessionId;
            UIModel.ResourceId = ResourceModel?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// No-op hook, called after new recording sections are stored on the model.
        /// </summary>
        protected virtual void UpdateRecording() {}
#endregion

#region Private Methods

        private async void ExecuteRequestRecordingSections(RecordingInfo recordingInfo)
        {
            try
            {
                // Returns without work when there is no resource, the recording line is off, or
                // there is no resource service.
                if (ResourceModel == null || ResourceModel.Id == Guid.Empty) return;
                if (!_canShowRecordingLine)
                {
                    return;
                }

                if (_resourceService == null)
                {
                    return;
                }
                var resourceId = ResourceModel.Id;
                // An end on or before 1 Jan 1901, or no info at all, falls back to the adjusted
                // now in UTC.
                var endTime = recordingInfo != null && recordingInfo.EndTime > new DateTime(1901, 1, 1) ? recordingInfo.EndTime : ExtensionMethods.AdjustedNow(DateTime.Now).ToUniversalTime();
                // A start of DateTime.MinValue, or no info, is sent as null.
                DateTime? startTime = recordingInfo?.StartTime > DateTime.MinValue ? recordingInfo.StartTime : null;
                var recSections = await _resourceService.GetRecordingSections(resourceId.ToString(), endTime, startTime,1);
                // A tile disposed during the await drops the result.
                if (IsDisposed)
                {
                    return;
                }

                var recordingInfoList = GetRecordingInfo(recSections);
                if (recordingInfoList?.Count > 0 && UIModel != null)
                {
                    _logger?.Debug("Recording Section found....");
                    // Written straight into the model, so no UIModel change fires and Play is not
                    // rerun; UpdateRecording lets a subclass apply it. An empty result leaves the
                    // old sections in place.
                    _uiModel.RecordingSectionsInfo = recordingInfoList;
                    UpdateRecording();
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged, so none escapes the async void handler.
                _logger?.Error("Crash", ex); 
            }
        }

        private void NotifyLoopStateChange()
        {
            if (_currentStateModel == null)
            {
                _currentStateModel = AVSyncModel.GetSyncStateModel(this);
            }

            // Carries only the loop change, sent without a version increase.
            _currentStateModel.MinorUpdate = new AVSyncModel { LoopInfo = LoopInfo };
            NotifySyncState(minorUpdate: true);
        }

        private void SetSpeedRange()
        {
            // Overwrites the shared static arrays, so every tile uses the settings read by the
            // latest Build.
            FastSpeeds = _appSettingsProvider.AppSettings.FastSpeeds;
            SlowSpeeds = _appSettingsProvider.AppSettings.SlowSpeeds;
        }
#endregion
    }
}

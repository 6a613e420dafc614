/*
 * Backs the recording settings page of one video channel. It loads the channel's recording setting
 * from the config service into an enable flag, a retention limit and a list of RecordingConfigVm
 * plans, tracks edits against a snapshot, and writes everything back through the video channel
 * service on Save. Each plan calls shared commands in this class, which open the new-schedule
 * dialog, the specify-event dialog or the maximum-limit alert, and send the result back to the
 * plan kept in _selectedRecordingConfig. While more than one plan exists, the instance holds a
 * ScheduleManager lock on a fixed schedule id under its own _id, and lock notifications decide
 * whether plans can be added. Reset, Reload and a video-stream update for the current resource all
 * dispose the plans, release the lock and reload from the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using ReactiveUI;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources.Schedules;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// The three dialog view models are built once and reused for every plan, so the only per-plan
    /// dialog state is the plan held in _selectedRecordingConfig between opening and closing a
    /// dialog.
    /// </summary>
    public class RecordingSettingVm : SettingBaseVm
    {
        #region Private
        private readonly IConfigNotificationService _configNotificationService;
        private readonly IConfigService _configService;
        private readonly DialogVm _dialogVm;
        private readonly IResourceService _resourceService;
        /// <summary>
        /// Content of _dialogVm; each time the dialog opens, it is reloaded with a blank schedule.
        /// </summary>
        private ScheduleVm _scheduleConfigDialogVm;
        private readonly ScheduleManager _scheduleManager;
        private readonly IScheduleService _scheduleService;
        private readonly DialogVm _dialogSpecifyEventDialogVm;
        private readonly SpecifyEventDialogVm _specifyEventDialogVm;
        private readonly DialogVm _maximumLimitCommandDialogVm;
        /// <summary>
        /// Handed to every plan as its NewScheculeCommand, so any plan can open the shared
        /// new-schedule dialog.
        /// </summary>
        private readonly DelegateCommand<RecordingConfigVm> _newScheduleCommand;
        private readonly IVideoChannelService _videoChannelService;
        private readonly IEventService _eventService;
        private readonly IDialogService _dialogService;
        private readonly CompositeDisposable _disposables = [];
        /// <summary>
        /// Owner key for every ScheduleManager Lock and Unlock call, so Unlock releases only this
        /// instance's hold.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        private DelegateCommand _addNewScheduleCommand;
        private DelegateCommand _addRecScheduleCommand;
        private DelegateCommand _closeCommand;
        private DelegateCommand<RecordingConfigVm> _delRecScheduleCommand;
        private DelegateCommand<RecordingConfigVm> _editRecScheduleCommand;
        private DelegateCommand _maximumLimitReachedCommand;
        private DelegateCommand _maximumLimitReachedOkCommand;
        /// <summary>
        /// The plan that the open schedule or specify-event dialog writes its result into.
        /// </summary>
        private RecordingConfigVm _selectedRecordingConfig;
        private DelegateCommand _specifyEventApplyAndCloseCommand;
        private DelegateCommand _specifyEventApplyCommand;
        private DelegateCommand _specifyEventCancelCommand;
        private ObservableCollection<RecordingConfigVm> _streamModels = [];

        /// <summary>
        /// _canAdd is the CanExecute of AddRecScheduleCommand, and lock notifications flip it;
        /// after changing it, callers must raise CanExecuteChanged.
        /// </summary>
        private bool _canAdd = true, _limitRetention, _recordingEnable;
        private int _retentionDuration;
        /// <summary>
        /// Starts unbounded and is replaced each time the license stream reports a retention range.
        /// </summary>
        private int _retentionDurationMaxlimit = int.MaxValue;
        /// <summary>
        /// True while this instance holds the lock itself; the lock handler then ignores every
        /// notification.
        /// </summary>
        private bool _skipUpdate;
        /// <summary>
        /// Streams of the channel from the last load; new plans are built from this list.
        /// </summary>
        private List<VideoStream> _streamList;

        #endregion Private

        #region Constructor
        public RecordingSettingVm(IConfigService configService,
            IConfigNotificationService configNotificationService,
            IVideoChannelService videoChannelService,
            IScheduleService scheduleService, IResourceService resourceService,
            ScheduleManager scheduleManager, IEventService eventService,
            IDialogService dialogService)
        {
            Header = "Recording";
            IconKey = ConfigIconKeys.Recordings;

            _scheduleService = scheduleService;
            _videoChannelService = videoChannelService;
            _resourceService = resourceService;
            _configService = configService;
            _eventService = eventService;
            _dialogService = dialogService;
            _configNotificationService = configNotificationService;
            _scheduleManager = scheduleManager;
            // Assigned before _dialogVm is built, because the dialog initializer creates
            // AddNewScheduleCommand, which observes properties of this instance.
            _scheduleConfigDialogVm = new ScheduleVm(null, _scheduleService, dialogService);
            // Removed again in Dispose before the manager is disposed.
            _scheduleManager.OnLockUpdate += ScheduleManager_OnLockUpdate;

            // New-schedule dialog: OK saves the schedule through AddNewScheduleCommand, and Cancel
            // hides it and resets the selected plan's schedule.
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 650,
                ShowHeader = true,
                Content = _scheduleConfigDialogVm,
                CancelCommand = CancelDialogCommand,
                Header = "create_new_schedule",
                ShowActionButtons = true,
                OkCommand = AddNewScheduleCommand,
                OkCaptionKey = "_save_"
            };

            _specifyEventDialogVm = new SpecifyEventDialogVm(eventService, _resourceService, false)
            {
                ApplyCommand = SpecifyEventApplyCommand,
                ApplyAndCloseCommand = SpecifyEventApplyAndCloseCommand,
                MaximumLimitReachedCommand = MaximumLimitReachedCommand
            };
            // Action buttons are hidden, so apply and apply-and-close come from commands on the
            // content; only cancel is wired here.
            _dialogSpecifyEventDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 650,
                ShowHeader = true,
                Content = _specifyEventDialogVm,
                CancelCommand = SpecifyEventCancelCommand,
                Header = "_specify_events",
                ShowActionButtons = false
            };

            var maxRecordingLimitAlert = new AlertVm
            {
                Content = _localeService.GetLocaleString("maximum_limit_reached_message"),
                IsCancelVisible = false,
            };
            // OK and Cancel both point to the same command, which only hides the alert.
            _maximumLimitCommandDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                Content = maxRecordingLimitAlert,
                OkCommand = MaximumLimitReachedOkCommand,
                CancelCommand = MaximumLimitReachedOkCommand,
                Header = _localeService.GetLocaleString("maximum_limit_reached"),
                ShowActionButtons = false
            };


            _newScheduleCommand = new DelegateCommand<RecordingConfigVm>(ExecuteSelectedScheduleCommand);

            // The stream-update filter reads _resourceModel when each update arrives, so updates
            // are matched against whatever resource is current at that time.
            SubscribeResources();
            TrackErrors = true;
            ShowFooter = true;
            ValidateLicense();
        }
        /// <summary>
        /// Each emission of AuthUpdateStream copies the licensed retention range into
        /// RetentionDurationMaxlimit.
        /// </summary>
        private void ValidateLicense()
        {
            GetAuthZStream();
            _authZService.AuthUpdateStream.Subscribe(_ =>
            {
                RetentionDurationMaxlimit = _authZService.LicRecordingRetentionRange;
            });
        }
        #endregion Constructor

        #region Commands
        /// <summary>
        /// Enabled only when the schedule dialog has changes and no errors; ObservesProperty
        /// re-evaluates it whenever either of those two properties changes.
        /// </summary>
        public DelegateCommand AddNewScheduleCommand => _addNewScheduleCommand ??=
            new DelegateCommand(ExecuteAddNewScheduleCommand, CanExecuteAddNewSchedule)
                .ObservesProperty(() => ScheduleConfigDialogVm.IsDirty)
                .ObservesProperty(() => ScheduleConfigDialogVm.HasError);

        public DelegateCommand AddRecScheduleCommand => _addRecScheduleCommand ??=
            new DelegateCommand(ExecuteAddRecScheduleCommand, () => _canAdd);

        public ICommand CancelDialogCommand => _closeCommand ??= new DelegateCommand(ExecuteCancelCommand);

        /// <summary>
        /// Guarded by CanExecDeleteRecSchedule, so a delete is offered only while more than one
        /// plan exists.
        /// </summary>
        public DelegateCommand<RecordingConfigVm> DeleteRecordingScheduleCommand => _delRecScheduleCommand ??=
            new DelegateCommand<RecordingConfigVm>(ExecDelRecordingScheduleCommand, CanExecDeleteRecSchedule);

        public DelegateCommand<RecordingConfigVm> SpecifyEventCommand => _editRecScheduleCommand ??=
            new DelegateCommand<RecordingConfigVm>(ExecuteSpecifyEventDialogCommand);

        public DelegateCommand SpecifyEventCancelCommand => _specifyEventCancelCommand ??=
            new(ExecuteSpecifyEventCancelCommand);

        public DelegateCommand SpecifyEventApplyCommand => _specifyEventApplyCommand ??=
            new(ExecuteSpecifyEventApplyCommand);

        public DelegateCommand SpecifyEventApplyAndCloseCommand => _specifyEventApplyAndCloseCommand ??=
            new(ExecuteSpecifyEventApplyAndCloseCommand);

        public DelegateCommand MaximumLimitReachedOkCommand => _maximumLimitReachedOkCommand ??=
            new(ExecuteMaximumLimitReachedOkCommand);

        private void ExecuteMaximumLimitReachedOkCommand()
        {
            _dialogService.HideDialog(_maximumLimitCommandDialogVm);
        }

        /// <summary>
        /// Given to the specify-event dialog, which uses it to open the small maximum-limit alert
        /// on top.
        /// </summary>
        public DelegateCommand MaximumLimitReachedCommand => _maximumLimitReachedCommand ??=
            new(ExecuteMaxSelCountCommand);

        private void ExecuteMaxSelCountCommand()
        {
            _dialogService.ShowDialog(_maximumLimitCommandDialogVm);
        }
        #endregion Commands

        #region Properties

        /// <summary>
        /// Limit Retention 
        /// </summary>
        public bool LimitRetention
        {
            get => _limitRetention;
            set
            {
                // Turning the limit on while the duration is 0 sets 14 first. That assignment runs
                // while _limitRetention is still false, so the 0-to-1 rule in RetentionDuration
                // does not apply and 14 is stored as is. Example: off with 0, then set true, gives
                // 14 days. A duration that is already 5 is kept.
                if (value && !_limitRetention && RetentionDuration == 0)
                {
                    RetentionDuration = 14;
                }

                SetProperty(ref _limitRetention, value);
            }
        }

        /// <summary>
        /// Is Recording source enable 
        /// </summary>>
        public bool RecordingEnable
        {
            get => _recordingEnable;
            set => SetProperty(ref _recordingEnable, value);
        }

        /// <summary>
        /// Recording Setting List 
        /// </summary>
        public ObservableCollection<RecordingConfigVm> RecordingSettingList
        {
            get => _streamModels;
            set => SetProperty(ref _streamModels, value);
        }

        /// <summary>
        /// Retention Duration 
        /// </summary>
        public int RetentionDuration
        {
            get => _retentionDuration;
            set
            {
                // With the limit on, 0 becomes 1. Example: limit on and 0 typed gives 1. Other
                // values pass through unchanged, including values above RetentionDurationMaxlimit.
                if(LimitRetention && value == 0)
                {
                    value = 1;
                }
                SetProperty(ref _retentionDuration, value);
                      
            }
        }

        /// <summary>
        /// Retention Duration max limit
        /// </summary>
        public int RetentionDurationMaxlimit
        {
            get => _retentionDurationMaxlimit;
            set => SetProperty(ref _retentionDurationMaxlimit, value);
        }

        /// <summary>
        /// Schedule Config Model
        /// </summary>
        public ScheduleVm ScheduleConfigDialogVm
        {
            get => _scheduleConfigDialogVm;
            set => SetProperty(ref _scheduleConfigDialogVm, value);
        }

        #endregion Properties

        #region public

        /// <summary>
        /// Dispose 
        /// </summary>>
        public override void Dispose()
        {
            // Disposes both dialog view models. The handler is detached before the shared manager
            // is disposed, and then the stream subscription in _disposables ends.
            base.Dispose();
            _scheduleConfigDialogVm.Dispose();
            _specifyEventDialogVm.Dispose();

            _scheduleManager.OnLockUpdate -= ScheduleManager_OnLockUpdate;
            _scheduleManager.Dispose();
            _disposables.Dispose();
        }

        /// <summary>
        /// Init Settings
        /// </summary>>
        /// <param name="resourceModel"></param>
        /// <param name="metaInfo"></param>
        public override async void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            try
            {
                // The base call runs first; when no resource is given, nothing else is loaded.
                base.InitSetting(resourceModel, metaInfo);

                if (resourceModel is null)
                    return;

                // Cleared before loading and the visitor call; the spinner surrounds only the
                // server load.
                IsSettingInitialised = false;
                AvStrategyVisitor.AcceptHost(this, resourceModel);
                ShowProgressSpinner();
                await LoadServerSetting(resourceModel);
                HideProgressSpinner();
                // The apply-to dialog is set up only when metaInfo is a list of resource models;
                // any other value skips it.
                var resourceModels = metaInfo as List<ResourceModel>;
                if (resourceModels != null)
                {
                    // Reload is passed as the callback, so applying to other resources reloads
                    // this page from the server.
                    ConfigureApplyToDialog(_configService, _configNotificationService, resourceModel,
                        resourceModels, Reload);
                    _applyAllSettingVm.LoadResources(resourceModels, false);
                }
            }
            catch (Exception ex)
            {
                //ignored
            }
        }

        private void Reload()
        {
            // Marshals onto the dispatcher thread so the plan list is changed there; without a
            // current Application or Dispatcher, nothing runs.
            Application.Current?.Dispatcher?.Invoke(async () =>
            {
                foreach (var item in RecordingSettingList)
                    item.Dispose();
                RecordingSettingList.Clear();
                // Releases this instance's lock before reloading; LoadServerSetting takes it again
                // if more than one plan comes back.
                _scheduleManager.Unlock("00000000-0000-0000-0000-000000000001", _id);
                await LoadServerSetting(_resourceModel);
            });
        }

        /// <summary>
        /// Reset Recording setting Settings
        /// </summary>>
        public override async void Reset()
        {
            try
            {
                base.Reset();
                ShowProgressSpinner();
                // Dirty registrations are cleared and the page marked clean before the old plans
                // are disposed; LoadServerSetting then calls RegisterProp, which records a fresh
                // snapshot.
                ClearRegistries();
                RegisterCollection(RecordingSettingList);
                SetDirty(false);
                foreach (var item in RecordingSettingList)
                    item.Dispose();
                RecordingSettingList.Clear();

                _scheduleManager.Unlock("00000000-0000-0000-0000-000000000001", _id);

                await LoadServerSetting(_resourceModel);
                HideProgressSpinner();
            }
            catch (Exception ex)
            {
                //ignored
            }
        }

        /// <summary>
        /// Makes the current values the new baseline, for this page through RegisterProp and for
        /// each plan through its own reset.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            RegisterProp();
            foreach (var recordingConfigVm in RecordingSettingList)
                recordingConfigVm.ResetChangeStatus();
            SetDirty(false);
        }

        #endregion public

        #region Command logic

        private bool CanExecuteAddNewSchedule()
        {
            // True only when the schedule dialog has unsaved edits and no validation error.
            return _scheduleConfigDialogVm.IsDirty && !_scheduleConfigDialogVm.HasError;
        }

        /// <summary>
        /// method to save recording setting details
        /// </summary>
        /// <returns>success of operation</returns>
        public override async Task<bool> Save(bool suppressSpinner)
        {
            // The global spinner shows unless the caller suppresses it, and it is turned off again
            // whatever the result.
            ShowGlobalSpinner = !suppressSpinner;
            // MaxRetention is a day span: with the limit on and a duration of 30 it is 30 days;
            // with the limit off it is zero days, whatever duration is stored. Each plan converts
            // itself through GetModel.
            var recordingSetting = new RecordingSetting
            {
                Enabled = RecordingEnable,
                MaxRetention = TimeSpan.FromDays(LimitRetention ? RetentionDuration : 0).ToXmlString(),
                SourceId = _resourceModel.Id.ToString(),
                Plans = RecordingSettingList.Select(v => v.GetModel(v)).ToList()
            };

            var result = await _videoChannelService.UpdateVideoRecordingSetting(recordingSetting, _resourceModel.Id);
            if (result)
            {
                // Only a successful update resets change tracking and writes the audit entry; a
                // failed update leaves the page dirty.
                ResetChangeStatus();
                await _auditLogger.Log("ConfigVideoChannel", "Modification", "Update", $"Recording settings changed for {_resourceModel?.Name}");
            }
            ShowGlobalSpinner = false;
            return result;
        }

        private bool CanExecDeleteRecSchedule(RecordingConfigVm recordingSchedule)
        {
            // Keeps at least one plan. Example: with 2 plans, delete is enabled; after one is
            // removed it is disabled.
            return RecordingSettingList?.Count > 1;
        }

        /// <summary>
        /// Command Logic to Delete Recording Schedule
        /// </summary>
        /// <param name="recordToDelete"></param>
        private void ExecDelRecordingScheduleCommand(RecordingConfigVm recordToDelete)
        {
            if (recordToDelete != null)
            {
                RecordingSettingList.Remove(recordToDelete);
                recordToDelete.Dispose();
                ValidateError();
                DeleteRecordingScheduleCommand?.RaiseCanExecuteChanged();

            }

            // Dropping back to one plan releases the lock and clears _skipUpdate, so this instance
            // reacts to other holders' locks again.
            if (RecordingSettingList.Count == 1)
            {
                _scheduleManager.Unlock("00000000-0000-0000-0000-000000000001", _id);
                _skipUpdate = false;
            }

            // Add availability may have changed through the lock handler, so the command is
            // re-queried.
            AddRecScheduleCommand?.RaiseCanExecuteChanged();
        }

        private void ValidateError()
        {
            // The page reports an error when any plan has one.
            SetError(RecordingSettingList.Any(v => v.HasError), false);
        }

        /// <summary>
        /// method to Add schedule of a user
        /// </summary>
        private async void ExecuteAddNewScheduleCommand()
        {
            try
            {
                // The dialog closes only after a successful save; on failure it stays open with
                // the edits.
                if (await _scheduleConfigDialogVm.Save())
                {
                    // Reads the saved schedule back from the service by the id that the save
                    // assigned, then attaches it to the plan that opened the dialog.
                    var schedule = await _scheduleService.GetScheduleById(_scheduleConfigDialogVm.ScheduleId);
                    _selectedRecordingConfig?.LoadSchedule(schedule);
                    _dialogService.HideDialog(_dialogVm);
                }
            }
            catch (Exception ex)
            {
                //ignored
            }
        }

        /// <summary>
        /// method to Add New RecordingVM in list
        /// </summary>
        private void ExecuteAddRecScheduleCommand()
        {
            // A new plan gets the same shared commands as loaded plans, but is built only from the
            // cached streams and the resource, with no stored plan.
            var recordingConfigVm = new RecordingConfigVm(_scheduleManager, _eventService)
            {
                NewScheculeCommand = _newScheduleCommand,
                DeleteRecordingScheduleCommand = DeleteRecordingScheduleCommand,
                SpecifyEventCommand = SpecifyEventCommand
            };
            recordingConfigVm.LoadModel(_streamList, _resourceModel);
            RecordingSettingList.Add(recordingConfigVm);
            ValidateError();

            // Adding a second plan takes the lock. _skipUpdate is set first, so this instance's
            // handler ignores notifications while it holds the lock.
            if (RecordingSettingList.Count > 1)
            {
                _skipUpdate = true;
                _scheduleManager.Lock("00000000-0000-0000-0000-000000000001", _id);
            }

            DeleteRecordingScheduleCommand?.RaiseCanExecuteChanged();
        }

        private void ExecuteCancelCommand()
        {
            // Hides the dialog, reverts the selected plan's schedule choice and forgets the plan.
            _dialogService.HideDialog(_dialogVm);
            _selectedRecordingConfig?.ResetSchedule();
            _selectedRecordingConfig = null;
        }

        private void ExecuteSelectedScheduleCommand(RecordingConfigVm obj)
        {
            // Stores the target plan, then loads a blank schedule with an empty Guid id. Example:
            // with 5 schedules in the manager, the default name is Schedule3.
            _selectedRecordingConfig = obj;
            //Initialize new schedule
            _scheduleConfigDialogVm.LoadModel(new Schedule
            {
                Id = Guid.Empty.ToString(),
                Name = $"Schedule{_scheduleManager.Schedules.Count - 2}"
            });
            _dialogService.ShowDialog(_dialogVm);
        }

        private async void ExecuteSpecifyEventDialogCommand(RecordingConfigVm obj)
        {
            try
            {
                _selectedRecordingConfig = obj;

                // The dialog is reinitialised before loading, and the plan's existing recording
                // conditions are copied into its model.
                await _specifyEventDialogVm.InitSpecifyEvent(false, false);

                var model = new SpecifyEventModel
                {
                    EventConditions = obj.RecordingConditions.Select(s => s.EventRecordingCondition).ToList()
                };

                _specifyEventDialogVm.Load(model);

                _dialogService.ShowDialog(_dialogSpecifyEventDialogVm);
            }
            catch (Exception ex)
            {
                //ignored
            }
        }

        private void ExecuteSpecifyEventCancelCommand()
        {
            // Discards the dialog's pending state without changing the selected plan.
            _specifyEventDialogVm.ResetState();
            _dialogService.HideDialog(_dialogSpecifyEventDialogVm);
        }

        private void ExecuteSpecifyEventApplyCommand()
        {
            // Writes the dialog model into the plan that opened it, and the dialog stays open;
            // apply-and-close does the same, then resets and hides it.
            _selectedRecordingConfig.Apply(_specifyEventDialogVm.GetModel());
        }

        private void ExecuteSpecifyEventApplyAndCloseCommand()
        {
            _selectedRecordingConfig.Apply(_specifyEventDialogVm.GetModel());
            _specifyEventDialogVm.ResetState();
            _dialogService.HideDialog(_dialogSpecifyEventDialogVm);
        }
        #endregion Command logic

        #region Private Methods

        /// <summary>
        /// Load the Server Setting
        /// </summary>
        /// <param name="resourceModel"></param>
        private async Task LoadServerSetting(ResourceModel resourceModel)
        {
            try
            {
                // ConfigureAwait(true) resumes on the calling context, so the property and
                // collection updates below run there.
                var result = await _configService.GetRecordingSetting(resourceModel.Id.ToString()).ConfigureAwait(true);
                if (result is not null)
                {
                    RecordingEnable = result.Enabled;
                    // Clearing the flag first means a stored duration of 0 is kept as 0 instead of
                    // being raised to 1 by the RetentionDuration rule. The flag is then on exactly
                    // when a non-zero duration was stored, so the default of 14 never applies
                    // here.
                    LimitRetention = false;
                    RetentionDuration = result.MaxRetention.GetDuration();
                    LimitRetention = RetentionDuration != 0;
                    _streamList = _videoChannelService.GetVideoStreams(resourceModel.Id);
                    // Plans are built only when the channel has at least one video stream.
                    if (_streamList?.Any() == true)
                    {

                        // The Select is lazy and runs inside AddRange; each plan is loaded from
                        // its stored model, the streams and the resource's stream models.
                        var plans = result.Plans?.Select(v =>
                        {
                            var recordingConfigVm = new RecordingConfigVm(_scheduleManager, _eventService)
                            {
                                NewScheculeCommand = _newScheduleCommand,
                                DeleteRecordingScheduleCommand = DeleteRecordingScheduleCommand,
                                SpecifyEventCommand = SpecifyEventCommand
                            };
                            _skipUpdate = false;
                            recordingConfigVm.LoadModel(v, _streamList, _resourceService.ResourceStreamModels, resourceModel);
                            return recordingConfigVm;
                        });
                        RecordingSettingList.AddRange(plans);

                        // With more than one stored plan, the lock is taken as in
                        // ExecuteAddRecScheduleCommand.
                        if (RecordingSettingList.Count > 1)
                        {
                            _skipUpdate = true;
                            _scheduleManager.Lock("00000000-0000-0000-0000-000000000001", _id);
                        }
                    }
                    // The snapshot is taken after the plans are added; when the server returns
                    // nothing, no snapshot is registered.
                    RegisterProp();
                }
            }
            catch (Exception ex)
            {
                //ignored
            }
        }

        /// <summary>
        /// Captures the current values in locals, and each registered check reports a change when
        /// the live value differs. Example: snapshot RecordingEnable true, set to false: dirty; set
        /// back to true: clean again.
        /// </summary>
        private void RegisterProp()
        {
            var recordingEnable = RecordingEnable;
            RegisterProp(nameof(RecordingEnable), () => !RecordingEnable.Equals(recordingEnable));

            var limitRetention = LimitRetention;
            RegisterProp(nameof(LimitRetention), () => !LimitRetention.Equals(limitRetention));

            var retentionDuration = RetentionDuration;
            // A duration change counts only if the limit was on when the snapshot was taken.
            RegisterProp(nameof(RetentionDuration), () => limitRetention && !RetentionDuration.Equals(retentionDuration));

            RegisterCollection(RecordingSettingList);
            RegisterCollection(RecordingSettingList, false);
        }

        private void ScheduleManager_OnLockUpdate(string scheduleId, bool lockStatus)
        {
            // Ignored while this instance holds the lock itself.
            if (_skipUpdate) return;
            if (string.Equals(scheduleId, "00000000-0000-0000-0000-000000000001"))
            {
                // A lock on the fixed id by another holder disables adding plans, and its release
                // enables adding again.
                _canAdd = !lockStatus;
                AddRecScheduleCommand?.RaiseCanExecuteChanged();
            }
            else
            {
                // A notification for any other schedule re-enables adding if it was off.
                if (!_canAdd)
                {
                    _canAdd = true;
                    AddRecScheduleCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        private void SubscribeResources()
        {
            // Updates for the current resource only are moved to the main thread scheduler and
            // trigger a full Reset; the subscription ends when Dispose disposes _disposables.
            _disposables.Add(
                _resourceService.ResourceVideoStreamUpdates
                    .Where(v => v == _resourceModel?.Id)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(v =>
                    {
                        Reset();
                    }));
        }
        #endregion Private Methods
    }
}

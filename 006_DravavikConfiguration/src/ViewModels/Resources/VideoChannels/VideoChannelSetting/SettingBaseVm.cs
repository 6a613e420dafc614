/*
 * Base view model for one settings tab of a video channel, which subclasses extend with their own
 * Save, Reset and update handling. InitSetting must run first: it fetches the audit logger, clears
 * the initialised flag, subscribes to the resource model's update event and builds the apply-all
 * command. Visit later marks the tab as initialised from a strategy model. ConfigureApplyToDialog
 * builds the apply-to dialog and supplies the config service that ExecuteApplyCommand uses, so the
 * copy only works after that call. Dispose releases the visitor, the dialog pair and the event
 * subscription.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    public abstract class SettingBaseVm : TabItemBaseVm
    {
        #region Private Members

        /// <summary>
        /// Assigned only in ConfigureApplyToDialog and read only by ExecuteApplyCommand.
        /// </summary>
        private IConfigService _configService;
        /// <summary>
        /// This dialog and the apply-all content below are rebuilt together, and the previous pair
        /// is disposed first.
        /// </summary>
        private DialogVm _applyAllSettingDialogVm;
        protected ApplyAllSettingVm _applyAllSettingVm;
        protected ResourceModel _resourceModel;
        /// <summary>
        /// Supplied through AcceptVisitor and disposed together with this tab.
        /// </summary>
        protected IConfigAvStrategyVisitor AvStrategyVisitor;
        protected IAuditLogger _auditLogger;
        #endregion

        #region | Public Members |
        /// <summary>
        /// False from InitSetting until Visit receives a strategy model, and reset to false on
        /// Dispose.
        /// </summary>
        private bool _isSettingInitialised;
        public bool IsSettingInitialised
        {
            get => _isSettingInitialised;
            set => SetProperty(ref _isSettingInitialised, value);
        }
        private bool _isLicensed = true;
        /// <summary>
        /// Whether the licence allows what the tab configures (the 360° tab follows the dewarp licence).
        /// </summary>
        public bool IsLicensed
        {
            get => _isLicensed;
            set => SetProperty(ref _isLicensed, value);
        }
        private bool _isNvrDisconnected;
        public bool IsNvrDisconnected
        {
            get => _isNvrDisconnected;
            set => SetProperty(ref _isNvrDisconnected, value);
        }
        #endregion

        #region | Commands |

        private ICommand _cancelCommand;
        /// <summary>
        /// Enabled only while IsDirty; ObservesProperty re-queries CanExecute whenever IsDirty
        /// raises a change.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelSettings, () => IsDirty)
                                                                            .ObservesProperty(() => IsDirty));

        private DelegateCommand _saveCommand;
        /// <summary>
        /// Enabled when dirty and, if TrackErrors is on, error-free. For example, IsDirty true,
        /// TrackErrors true and HasError true disables it, while the same values with TrackErrors
        /// false enable it.
        /// </summary>
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveSettings, () => IsDirty && (!TrackErrors || !HasError))
                                                               .ObservesProperty(() => IsDirty)
                                                               .ObservesProperty(() => HasError));
        /// <summary>
        /// Set by ConfigureApplyToDialog, and ApplyAllCommand takes its CanExecute from it through
        /// ObservesCanExecute.
        /// </summary>
        private bool _canApplyTo;
        public bool CanApplyTo
        {
            get => _canApplyTo;
            set => SetProperty(ref _canApplyTo, value);
        }

        /// <summary>
        /// Stays null until InitApplyAllCommand runs, and is set back to null when that method is
        /// passed false.
        /// </summary>
        public DelegateCommand ApplyAllCommand { get; private set; }

        private ICommand _closeDialogCommand;
        public ICommand CloseDialogCommand => _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCloseDialogCommand));

        private DelegateCommand<ApplyToRequestModel> _applyCommand;
        public DelegateCommand<ApplyToRequestModel> ApplyCommand => _applyCommand ?? (_applyCommand = new DelegateCommand<ApplyToRequestModel>(ExecuteApplyCommand));

        private ICommand _navigationRequestCommand;
        public ICommand NavigationRequestCommand => _navigationRequestCommand ?? (_navigationRequestCommand = new DelegateCommand<string>(ExecuteNavigationRequestCommand));

        #endregion

        #region Ctor

        protected SettingBaseVm()
        {

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Order matters: the logger is fetched before anything else so later handlers can use it,
        /// and the command is rebuilt after the model is rebound.
        /// </summary>
        public virtual void InitSetting(ResourceModel resourceModel, object metaInfo)
        {
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
            IsSettingInitialised = false;
            UpdateResourceModel(resourceModel);
            InitApplyAllCommand();
        }

        public virtual void AcceptVisitor(IConfigAvStrategyVisitor avStrategyVisitor)
        {
            AvStrategyVisitor = avStrategyVisitor;
        }

        public void InitApplyAllCommand(bool canHaveApplyAllCommand = true)
        {
            // Each call creates a new command instance, so a binding picks it up only if the tab
            // raises a change for ApplyAllCommand.
            ApplyAllCommand = canHaveApplyAllCommand ? new DelegateCommand(ExecuteApplyAllCommand).ObservesCanExecute(() => this.CanApplyTo) : null;
        }

        private void UpdateResourceModel(ResourceModel resourceModel)
        {
            // The handler is detached from the old model before the swap so that its updates stop
            // reaching this tab. A null argument leaves the tab with no subscription.
            if (_resourceModel != null)
            {
                _resourceModel.OnObjectUpdate -= _resourceModel_OnObjectUpdate;
            }
            _resourceModel = resourceModel;
            if (_resourceModel != null)
            {
                _resourceModel.OnObjectUpdate += _resourceModel_OnObjectUpdate;
            }
        }

        public virtual void Visit(StrategyModel strategyModel)
        {
            // Marks setup as finished, hides the progress spinner and sets IsNvrDisconnected only
            // when the strategy type is Disconnected.
            IsSettingInitialised = true;
            HideProgressSpinner();
            IsNvrDisconnected = strategyModel.StrategyType == StrategyType.Disconnected;
        }

        #endregion

        #region Private Methods

        private void _resourceModel_OnObjectUpdate(object sender, ResourceModel e)
        {
            // The event carries a model that may be a different instance, so the subscription
            // moves to it before subclasses react.
            UpdateResourceModel(e);
            OnResourceModelUpdate();
        }

        protected virtual void OnResourceModelUpdate()
        {

        }

        /// <summary>
        /// Any earlier dialog and content are disposed before new ones are created, so repeated
        /// calls do not pile up instances.
        /// </summary>
        public void ConfigureApplyToDialog(IConfigService configService, IConfigNotificationService configNotificationService, ResourceModel resourceModel, List<ResourceModel> sameTypeResources, System.Action onUpdate)
        {
            _configService = configService;
            _applyAllSettingDialogVm?.Dispose();
            _applyAllSettingVm?.Dispose();

            _applyAllSettingVm = new ApplyAllSettingVm(configNotificationService, resourceModel, onUpdate)
            {
                ApplyCommand = ApplyCommand,
                CheckAllKey = "video_channels",
                ShowCopyOptions = true
            };

            _applyAllSettingDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 150, 0, 0),
                Width = 500,
                Height = 550,
                ShowHeader = true,
                Header = "apply_to_video_channels",
                CancelCommand = CloseDialogCommand,
                ShowActionButtons = false,
                Content = _applyAllSettingVm
            };
            // For example, a list with one entry gives false and a list with three entries gives
            // true. A null list throws here.
            CanApplyTo = sameTypeResources.Count > 1;
        }
        public abstract Task<bool> Save(bool suppressSpinner);

        public virtual void Reset()
        {

        }

        public virtual void Load(ConfigVideoResourceVm configVideoResourceVm)
        {
            IsSelected = true;
        }

        public virtual void Unload()
        {
        }
        #endregion

        #region | Command Handlers |

        protected virtual void ExecuteCancelSettings()
        {
            // Reset runs only when there are edits to discard.
            if (IsDirty)
            {
                Reset();
            }
        }

        protected virtual void ExecuteSaveSettings()
        {
            // Save is called without being awaited, so this handler returns before the save
            // completes.
            if (IsDirty)
            {
                Save(false);
            }
        }

        private void ExecuteApplyAllCommand()
        {
            // The content is reset and then loaded on every opening, so each time the dialog
            // starts from fresh state.
            _applyAllSettingVm.Reset();
            _applyAllSettingVm.Load();
            ShowDialog(_applyAllSettingDialogVm);
        }
        private void ExecuteCloseDialogCommand()
        {
            // The error alert in ExecuteApplyCommand also uses this command for its OK and Cancel
            // buttons.
            _applyAllSettingVm.Unload();
            HideDialog(_applyAllSettingDialogVm);
        }
        /// <summary>
        /// An exception from the copy is logged and leaves copied false, so a thrown error and a
        /// false result both end in the same alert.
        /// </summary>
        private async void ExecuteApplyCommand(ApplyToRequestModel applyToRequestModel)
        {
            var copied = false;
            try
            {
                copied = await _configService.UpdateVideosCopySettings(applyToRequestModel);
            }
            catch (Exception ex)
            {
                _loggerFactory.GetSystemLogger(Modules.ConfigModule).Error("Copying video channel settings failed", ex);
            }

            // A refused or failed copy is reported in place of the copy dialog, so it is not taken
            // for done.
            if (!copied)
            {
                ShowDialog(new DialogVm
                {
                    Margin = new Thickness(0, 150, 0, 0),
                    Width = 300,
                    Height = 200,
                    ShowHeader = true,
                    Header = "errorTxt",
                    Content = new AlertVm { Content = _localeService.GetLocaleString("1"), IsCancelVisible = false },
                    CancelCommand = CloseDialogCommand,
                    OkCommand = CloseDialogCommand
                });
            }
        }
        protected virtual void ExecuteNavigationRequestCommand(string parameter)
        {
            
        }

        #endregion

        public override void Dispose()
        {
            // The flags are cleared first, then owned objects are disposed, and the handler is
            // detached from the current model before base cleanup runs.
            IsSettingInitialised = false;
            IsNvrDisconnected = false;
            AvStrategyVisitor?.Dispose();
            _applyAllSettingVm?.Dispose();
            _applyAllSettingDialogVm?.Dispose();
            if (_resourceModel != null)
            {
                _resourceModel.OnObjectUpdate -= _resourceModel_OnObjectUpdate;
            }
            base.Dispose();
        }
    }
}

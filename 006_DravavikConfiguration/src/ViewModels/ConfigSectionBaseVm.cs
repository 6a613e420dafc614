/*
 * Base view model for one configuration section. ConfigDetailsVm selects, handles, saves, resets
 * and unloads each section through the virtual members here, whose defaults do nothing and
 * complete at once. The commands take their availability from IsDirty, IsLicensed, HasError and
 * TrackErrors and re-query when those properties change. The class also builds its own save dialog
 * and TaskCompletionSource pair for subclasses that need to ask before acting. Its dialog commands
 * complete that pair with true, false or null as in ConfigDetailsVm, so _tcs must be set before
 * either of them runs.
 */
using Microsoft.Win32;
using Prism.Commands;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels
{
    public class ConfigSectionBaseVm : ChangeNotifier
    {
        
        protected IAuditLogger _auditLogger;

        /// <summary>
        /// Protected so a subclass can create it before opening SaveDialogVm; the dialog commands
        /// complete it.
        /// </summary>
        protected TaskCompletionSource<bool?> _tcs;

        private ICommand _dialogDoNotSaveCommand;
        private ICommand _dialogSaveCommand;
        private ICommand _cancelCommand;
        private ICommand _saveCommand;

        protected DialogVm SaveDialogVm;

        public ConfigSectionBaseVm()
        {
            SaveDialogVm = new DialogVm()
            {
                Margin = new System.Windows.Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 200,


                Content = new AlertVm()
                {
                    Content = _localeService.GetLocaleString("confirmBody"),
                    OkContent = "Save",
                    CancelContent = _localeService.GetLocaleString("not_save"),
                    IsAddonButtonVisible = true
                },
                ShowHeader = true,
                Header = _localeService.GetLocaleString("confirmHeader"),
                OkCommand = DialogSaveCommand,
                CancelCommand = DialogDoNotSaveCommand

            };
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
        }
        public ICommand DialogDoNotSaveCommand => _dialogDoNotSaveCommand ??= new DelegateCommand<string>(this.ExecuteDialogDoNotSaveCommand);

        /// <summary>
        /// Unlike SaveCommand, this ignores IsLicensed and re-queries only when HasError changes.
        /// </summary>
        public ICommand DialogSaveCommand => _dialogSaveCommand ??= new DelegateCommand(this.ExecuteDialogSaveCommand, () => IsDirty && (!TrackErrors || !HasError)).ObservesProperty(() => HasError);

        /// <summary>
        /// "false" completes with false; "true" or unparseable text completes with null.
        /// </summary>
        protected virtual void ExecuteDialogDoNotSaveCommand(string cancelled)
        {
            if (bool.TryParse(cancelled, out bool cancelResult))
            {
                _tcs.SetResult(!cancelResult ? false : null);
            }
            else
            {
                _tcs.SetResult(null);
            }
        }
        protected virtual void ExecuteDialogSaveCommand()
        {
            _tcs.SetResult(true);
        }
        /// <summary>
        /// Enabled only while there are unsaved changes; discards them through Reset(false), which
        /// lets the spinner show.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(this.ExecuteCancelSettings, () => IsDirty).ObservesProperty(() => IsDirty);

        protected virtual void ExecuteCancelSettings()
        {
            if (IsDirty)
            {
                Reset(false);
            }
        }
        /// <summary>
        /// ConfigDetailsVm reads this CanExecute to decide whether its leave dialog may offer Save.
        /// An unlicensed section never saves; errors block saving only when TrackErrors is set.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ??= new DelegateCommand(this.ExecuteSaveSettings, () => IsLicensed && IsDirty && (!TrackErrors || !HasError)).ObservesProperty(() => IsLicensed).ObservesProperty(() => IsDirty).ObservesProperty(() => HasError);

        /// <summary>
        /// Passes false so the spinner may show, whereas the leave dialog in ConfigDetailsVm passes
        /// true.
        /// </summary>
        protected virtual void ExecuteSaveSettings()
        {
            if (IsDirty)
            {
                Save(false);
            }
        }

        private string _navigatePath;
        public string NavigatePath
        {
            get
            {
                return _navigatePath;
            }
            set
            {
                SetProperty(ref _navigatePath, value);
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// ConfigDetailsVm sets this only around the Save or Reset it triggers from its leave
        /// dialog.
        /// </summary>
        public bool IsSwitchingTab{ get; set; }

        public ConfigTypeEnum ConfigType { get; set; }

        protected bool _isLicenseExpired = false;
        private bool _isLicensed = true;
        public bool IsLicensed
        {
            get => _isLicensed;
            set => SetProperty(ref _isLicensed, value);
        }
        private bool _isVisible = true;

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// The default accepts no context; subclasses override it to accept one.
        /// </summary>
        public virtual bool CanHandle(object context)
        {
            return false;
        }

        private string _displayName;

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        private bool _showGlobalSpinner;
        /// <summary>
        /// Set by the sections while they load or save.
        /// </summary>
        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        /// <summary>
        /// SectionCategory places the section in a tree group, and Order sorts it within that
        /// group.
        /// </summary>
        public SectionCategory SectionCategory { get; set; }
        public int Order { get; set; }

        public string IconKey { get; set; }
        /// <summary>
        /// Called when the section is selected and again on re-selection, with metaInfo from the
        /// caller (null from the tree).
        /// </summary>
        public virtual Task Handle(object metaInfo)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// suppressSpinner is true when called from the leave dialog and false when called from
        /// SaveCommand.
        /// </summary>
        public virtual Task Save(bool suppressSpinner)
        {
            return Task.FromResult<object>(null);
        }

        public virtual void Reset(bool suppressSpinner)
        {
        }

        /// <summary>
        /// Also clears the dirty flag, so SaveCommand and CancelCommand disable afterwards.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            SetDirty(false);
        }

        /// <summary>
        /// Called on the outgoing section before the next one is selected.
        /// </summary>
        public virtual void Unload()
        {
        }
    }
}

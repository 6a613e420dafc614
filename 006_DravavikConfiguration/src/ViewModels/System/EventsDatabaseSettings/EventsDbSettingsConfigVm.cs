/*
 * Presents the events-database section of the system configuration. When the section is selected,
 * it fetches event details from the events-database service. It then shows whether events are
 * enabled, the database kind and the authentication mode as localized text. Two child view models,
 * one for changing credentials and one for changing the database, share that service and a cancel
 * command that reloads this section. The change commands flip the children's IsHidden flags so
 * that at most one child is shown. Reset and change-status calls cascade down to both children.
 */
using Prism.Commands;
using Dravavik.Common.Models.Enums;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.SystemSettings.EventsDatabaseSettings
{
    internal class EventsDbSettingsConfigVm : ConfigSectionBaseVm
    {
        private readonly IEventsDbSettingsService _eventDbService;
        private DatabaseType _dataBaseType;
        private AuthenticationType _authenticationType;
        private bool _isConnected;
        private string _eventDatabaseProvided;
        private string _authenticationMode;
        private bool _showGlobalSpinner = false;
        private bool _showChangeUserCredsVm = false;
        private bool _showChangeDbVm = false;
        public EventsDbSettingsConfigVm(IEventsDbSettingsService eventDbService)
        {
            _eventDbService = eventDbService;
            DisplayName = "Events Database Settings";
            IconKey = ConfigIconKeys.EventsDatabaseSettings;
            SectionCategory = SectionCategory.System;
            Order = 5;
            TrackErrors = true;
            // Builds one help text for both children from a locale string. Bullet placeholder
            // tokens become newline-plus-bullet, the space token becomes a space, and other line
            // breaks, tabs and "@n@" markers are stripped.
            string description = _localeService.GetLocaleString("user_crenditial_database_on_appserver").Replace("#ValnebexBullet#", "\n•").Replace("@n@", "").Replace("\r\n", "").Replace("\t", "").Replace("#ValnebexSpace#", " ");
            // Each child gets the cancel command, so cancelling inside a child reloads this whole
            // section through Reset(false).
            ChangeUserCredsVm = new(_eventDbService, _parentCancelCommand) { AutoArchiveInfo = description };
            ChangeDbVm = new(_eventDbService, _parentCancelCommand) { AutoArchiveInfo = description };
        }
        /// <summary>
        /// Loading happens only when the section is selected, and both child panels are hidden
        /// first. The audit entry is written on every call, selected or not.
        /// </summary>
        public override async Task Handle(object metaInfo)
        {
            if (IsSelected)
            {
                ChangeUserCredsVm.IsHidden = true;
                ChangeDbVm.IsHidden = true;
                Load(false);
            }

            await _auditLogger.Log("ConfigEventsDatabase", "Navigation", "Click", $"Clicked to: {"Events-Database-Settings"}");
        }

        /// <summary>
        /// Callers do not await this async void method, so it returns at the first await. The
        /// fetched values and the spinner update arrive later.
        /// </summary>
        public async void Load(bool suppressSpinner)
        {
            // A true suppressSpinner keeps the spinner off. For example, Reset(true) reloads
            // without it, while Handle passes false and shows it.
            if (suppressSpinner)
                ShowGlobalSpinner = false;
            else
                ShowGlobalSpinner = true;

            ResetChangeStatus();
            ChangeUserCredsVm.LoadModel();
            ChangeDbVm.LoadModel();

            EventsDbSettingsModel? eventDetails = await _eventDbService.GetEventDetails();
            // When the service returns null, the displayed values keep whatever the previous load
            // set.
            if (eventDetails != null)
            {
                // Counts as connected only when the system event's state is Enabled. Any other
                // state shows as not connected.
                IsConnected = eventDetails.SystemEvent.EventState == EventState.Enabled;
                _authenticationType = eventDetails.DatabaseConfiguration.AuthenticationMode;
                _dataBaseType = eventDetails.DatabaseConfiguration.DatabaseType;

                // Anything other than Windows authentication is shown as SQL Server
                // authentication. Anything other than the provided database type is shown as
                // external.
                AuthenticationMode = _authenticationType == AuthenticationType.WindowsAuthentication ? _localeService.GetLocaleString("_WindowsAuthentication_") : _localeService.GetLocaleString("_SqlServerAuthentication_");
                EventDatabaseProvided = _dataBaseType == DatabaseType.ValnebexProvided ? _localeService.GetLocaleString("_ValnebexProvided_") : _localeService.GetLocaleString("_External_");
            }
            // Runs after the fetch whether or not details came back.
            ShowGlobalSpinner = false;
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }
        public string EventDatabaseProvided
        {
            get => _eventDatabaseProvided;
            set => SetProperty(ref _eventDatabaseProvided, value);
        }
        public string AuthenticationMode
        {
            get => _authenticationMode;
            set => SetProperty(ref _authenticationMode, value);
        }
        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        public ChangeUserCredsVm ChangeUserCredsVm { get; set; }
        public ChangeDbVm ChangeDbVm { get; set; }

        public bool ShowChangeUserCredsVm
        {
            get => _showChangeUserCredsVm;
            set => SetProperty(ref _showChangeUserCredsVm, value);
        }
        public bool ShowChangeDbVm
        {
            get => _showChangeDbVm;
            set => SetProperty(ref _showChangeDbVm, value);
        }

        /// <summary>
        /// Each read creates a new command. Running it shows the credentials panel and hides the
        /// database panel.
        /// </summary>
        public DelegateCommand ChangeUserCredsCommand
        {
            get
            {
                return new(() =>
                {
                    ChangeUserCredsVm.IsHidden = false;
                    ChangeDbVm.IsHidden = true;
                });
            }
        }
        /// <summary>
        /// The mirror of the credentials command: it shows the database panel and hides the
        /// credentials panel.
        /// </summary>
        public DelegateCommand ChangeDbCommand
        {
            get
            {
                return new(() =>
                {
                    ChangeUserCredsVm.IsHidden = true;
                    ChangeDbVm.IsHidden = false;
                });
            }
        }

        #region Commands
        /// <summary>
        /// Each read yields a new DelegateCommand bound to ExecuteParentCancel.
        /// </summary>
        private ICommand _parentCancelCommand
        {
            get
            {
                return new DelegateCommand(ExecuteParentCancel);
            }
        }
        #endregion

        #region Methods
        private void ExecuteParentCancel()
        {
            Reset(false);
        }
        /// <summary>
        /// A reset of a section that is not selected does nothing. The data is then reloaded by
        /// Handle the next time the section is selected.
        /// </summary>
        public override void Reset(bool suppressSpinner)
        {
            if (IsSelected)
                Load(suppressSpinner);
        }
        /// <summary>
        /// Clears this section's change tracking and then both children's, so no pending edits
        /// remain flagged after a reload.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            ChangeDbVm.ResetChangeStatus();
            ChangeUserCredsVm.ResetChangeStatus();
        }
        #endregion
    }
}

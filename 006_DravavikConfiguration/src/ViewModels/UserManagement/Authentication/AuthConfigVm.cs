/*
 * Backs the authentication settings page. It loads the authentication modes, the Active Directory
 * connection, the emergency-access permission and the authorization roles from
 * IUserManagementService in parallel, copies them into bindable properties, and snapshots those
 * values so the base class can report the page as dirty when any of them changes. Saving picks one
 * of three auth ids from LocalModeActive and OverrideMode, activates it, and then persists only
 * the matching block of settings before taking a new snapshot. A license stream subscribed in the
 * constructor keeps IsActiveDirectoryLicensed current, which gates the command that reloads the
 * Active Directory fields. GetAuthSetting must fill the private model fields before LoadAuthModel,
 * Reset or the reset command can use them.
 */
using Prism.Commands;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.UserManagement;
using Dravavik.Configuration.ViewModels;
using Dravavik.Common.Models.App;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.UserManagement.Authentication
{
    internal class AuthConfigVm : ConfigSectionBaseVm
    {
        /// <summary>
        /// Sets the section's display metadata, then runs Init before ValidateLicense; the license
        /// subscription created there is held in _disposable until Dispose releases it.
        /// </summary>
        public AuthConfigVm(IUserManagementService userManagementService)
        {
            DisplayName = "Authentication";
            IconKey = ConfigIconKeys.Authentication;
            SectionCategory = SectionCategory.UserManagement;
            Order = 1;

            _userManagementService = userManagementService;
            Init();
            ValidateLicense();
        }

        #region Private Constant

        /// <summary>
        /// These ids are compared with AuthenticationMode.Id to tell which mode is active and are
        /// passed to ActivateAuthService on save; ActiveDirectoryAuthId is also written as the
        /// rollback target of the emergency permission.
        /// </summary>
        public const string ActiveDirectoryAuthId = "00000000-0000-0000-0000-000000000002";
        private const string EmergencyAuthId = "00000000-0000-0000-0000-000000000003";
        private const string LocalAuthId = "00000000-0000-0000-0000-000000000001";
        #endregion

        #region Private Fields

        /// <summary>
        /// These hold the last values fetched by GetAuthSetting and stay null until a selected
        /// Handle completes; the Load methods either return early on a null source or use
        /// null-conditional access.
        /// </summary>
        private ActiveDirectory _activeDirInfo = null!;
        private EmergencyAuthPermission _emergencyAuthInfo = null!;
        private List<AuthenticationMode> _authenticationInfo = null!;
        private List<AuthorizationRole> _authorizationRoles = null!;
        #endregion

        #region Private Fields

        private readonly IUserManagementService _userManagementService;
        /// <summary>
        /// Subscription to the license update stream; disposed and cleared in Dispose.
        /// </summary>
        private IDisposable? _disposable;
        #endregion

        #region Object Properties

        private bool _isActiveDirectoryLicensed;
        private bool _localModeActive;
        private bool _overrideMode;
        private bool _allowOverrideMode;
        private bool _useSsl;
        private ICommand? _activeDirCommand;
        private DelegateCommand? _testConnectionCommand;
        private int _upHourTime;
        private int _upMinTime;
        private List<string> _userRoleList = null!;
        private string _connectionStatus = null!;
        private string _domain = null!;
        private string _emergencyPassword = null!;
        private string _host = null!;
        private string _password = null!;
        private string? _selectedAuthorizationRole;
        private string _username = null!;

        #endregion

        #region Object Methods

        /// <summary>
        /// GetAuthZStream is called before _authZService.AuthUpdateStream is subscribed to. Each
        /// update copies the license flag into IsActiveDirectoryLicensed, so bindings and
        /// ActiveDirCommand see the change.
        /// </summary>
        private void ValidateLicense()
        {
            GetAuthZStream();

            _disposable = _authZService.AuthUpdateStream.Subscribe(_ =>
            {
                IsActiveDirectoryLicensed = _authZService.LicAllowActiveDirectory;
            });
        }

        #endregion

        #region Object Properties

        public bool IsActiveDirectoryLicensed
        {
            get => _isActiveDirectoryLicensed;
            set=> SetProperty(ref _isActiveDirectoryLicensed, value);
        }

        public bool LocalModeActive
        {
            get => _localModeActive;
            set => SetProperty(ref _localModeActive, value);
        }

        public bool OverrideMode
        {
            get => _overrideMode;
            set => SetProperty(ref _overrideMode, value);
        }

        public bool AllowOverrideMode
        {
            get => _allowOverrideMode;
            set => SetProperty(ref _allowOverrideMode, value);
        }

        public bool UseSSL
        {
            get => _useSsl;
            set => SetProperty(ref _useSsl, value);
        }

        /// <summary>
        /// Created once on first access; ObservesCanExecute re-evaluates availability whenever
        /// IsActiveDirectoryLicensed raises a property change, so the command is disabled while
        /// that flag is false.
        /// </summary>
        public ICommand ActiveDirCommand => _activeDirCommand ??= new DelegateCommand(ResetActiveDirectorySetting)
            .ObservesCanExecute(() => IsActiveDirectoryLicensed);

        /// <summary>
        /// Availability depends on Host, Domain, Username and Password; their setters raise
        /// CanExecuteChanged so the button updates as the values change.
        /// </summary>
        public DelegateCommand TestConnectionCommand =>
            _testConnectionCommand ??= new DelegateCommand(ExecTestConnectionCommand, CanExecuteTestConnection);

        /// <summary>
        /// Whitespace-only counts as empty: a Host of "  " disables the test even when the other
        /// three fields are filled.
        /// </summary>
        private bool CanExecuteTestConnection()
        {
            return !string.IsNullOrWhiteSpace(Host) &&
                   !string.IsNullOrWhiteSpace(Domain) &&
                   !string.IsNullOrWhiteSpace(Username) &&
                   !string.IsNullOrWhiteSpace(Password);
        }

        public int UpHourTime
        {
            get => _upHourTime;
            set => SetProperty(ref _upHourTime, value);
        }

        public int UpMinTime
        {
            get => _upMinTime;
            set => SetProperty(ref _upMinTime, value);
        }

        public List<string> UserRoleList
        {
            get => _userRoleList;
            set => SetProperty(ref _userRoleList, value);
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set => SetProperty(ref _connectionStatus, value);
        }

        public string Domain
        {
            get => _domain;
            // The callback runs only when the value actually changes, making the command re-query
            // CanExecuteTestConnection.
            set => SetProperty(ref _domain, value, () => TestConnectionCommand?.RaiseCanExecuteChanged());
        }

        public string EmergencyPassword
        {
            get => _emergencyPassword;
            set => SetProperty(ref _emergencyPassword, value);
        }

        public string Host
        {
            get => _host;
            set => SetProperty(ref _host, value, () => TestConnectionCommand?.RaiseCanExecuteChanged());
        }

        public string Password
        {
            get => _password;
            set=> SetProperty(ref _password, value, () => TestConnectionCommand?.RaiseCanExecuteChanged());
        }

        public string? SelectedAuthorizationRole
        {
            get => _selectedAuthorizationRole;
            set => SetProperty(ref _selectedAuthorizationRole, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value, () => TestConnectionCommand?.RaiseCanExecuteChanged());
        }

        #endregion

        #region Object Overridden Methods

        /// <summary>
        /// Settings are reloaded only when this section is selected, and the spinner is hidden in
        /// finally so a failed load does not leave it showing. The navigation audit entry is
        /// written whether or not the section is selected.
        /// </summary>
        public override async Task Handle(dynamic metaInfo)
        {
            if (IsSelected)
            {
                ShowProgressSpinner();
                try
                {
                    await GetAuthSetting();
                }
                finally
                {
                    HideProgressSpinner();
                }
            }

            await _auditLogger.Log(nameof(UiComponent.ConfigAuthentication), nameof(AuditType.Navigation),
                nameof(AuditOpType.Click),
                $"{UiStrings.ClickedTo}: {DisplayName}");
        }

        /// <summary>
        /// Discards edits by rebuilding the properties from the cached model fields rather than
        /// fetching again. Registries are cleared first so that the RegisterProp call inside
        /// LoadAuthModel snapshots the restored values. Does nothing when the section is not
        /// selected.
        /// </summary>
        public override void Reset(bool suppressSpinner)
        {
            if (!IsSelected) return;

            base.Reset(suppressSpinner);
            ClearRegistries();
            LoadAuthModel();
            SetDirty(false);
            ConnectionStatus = string.Empty;
        }
        /// <summary>
        /// Clears the change-tracking snapshots and the dirty flag before base.Unload runs.
        /// </summary>
        public override void Unload()
        {
            ClearRegistries();
            SetDirty(false);
            base.Unload();
        }

        /// <summary>
        /// After the base logout handling, runs the same cleanup as Unload.
        /// </summary>
        protected override void OnLogout()
        {
            base.OnLogout();
            Unload();
        }

        /// <summary>
        /// Disposing the license subscription stops further updates to IsActiveDirectoryLicensed;
        /// setting the field to null makes a repeated Dispose skip it.
        /// </summary>
        public override void Dispose()
        {
            _disposable?.Dispose();
            _disposable = null;
            base.Dispose();
        }

        public override async Task Save(bool suppressSpinner)
        {
            // Local mode takes precedence: LocalModeActive selects LocalAuthId regardless of
            // OverrideMode; otherwise OverrideMode selects EmergencyAuthId, else
            // ActiveDirectoryAuthId.
            var authId = LocalModeActive ? LocalAuthId : OverrideMode ? EmergencyAuthId : ActiveDirectoryAuthId;
            var result = await _userManagementService.ActivateAuthService(authId);

	        // Local mode has no settings of its own to persist, so it counts as success once
	        // activation succeeds; otherwise the emergency or Active Directory save decides. If
	        // activation fails, nothing else is saved.
	        if (result)
		        result = LocalModeActive || (OverrideMode
			        ? await SaveEmergencyAuthSetting()
			        : await SaveActiveDirSetting());

	        // Only on full success is the baseline retaken, AllowOverrideMode updated to follow
	        // the new mode, listeners told whether a non-local mode is in use, and the audit entry
	        // written; on failure the page stays dirty.
	        if (result)
	        {
		        AllowOverrideMode = !LocalModeActive;
                ResetChangeStatus();
                _authService.NotifyUserMode(!LocalModeActive);
                await AuditOnSave();
            }
        }

        private async Task AuditOnSave()
        {
            await _auditLogger.Log(nameof(UiComponent.ConfigAuthentication), 
                nameof(AuditType.Modification),
                nameof(AuditOpType.Update),
                UiStrings.AuthChanged);
        }

        /// <summary>
        /// Clears the old snapshots, captures the current values as the new baseline and marks the
        /// page clean.
        /// </summary>
        public override void ResetChangeStatus()
        {
            base.ResetChangeStatus();
            ClearRegistries();
            RegisterProp();
            SetDirty(false);
        }
        #endregion

        #region Command handlers

        /// <summary>
        /// ConnectionStatus is cleared first so an earlier result is not shown during the test. The
        /// setting is built the same way as in SaveActiveDirSetting, with the password encoded
        /// together with the username.
        /// </summary>
        private async void ExecTestConnectionCommand()
        {
            try
            {
                ShowProgressSpinner();

                ConnectionStatus = string.Empty;
                var setting = new ActiveDirectory
                {
                    Domain = Domain,
                    Host = Host,
                    Password = _userManagementService.Base64Encode(Username, Password),
                    Username = Username,
                    UseSSL = UseSSL
                };

                var result = await _userManagementService.VerifyActiveDirectorySetting(setting);

                // A null result means the connection worked; a non-null result carries a Code
                // whose text is used as the locale key for the message shown.
                ConnectionStatus = result == null
                    ? UiStrings.AdConnectionSuccessful
                    : _localeService.GetLocaleString(result.Code.ToString());
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                HideProgressSpinner();
            }
        }
        #endregion

        #region Object Methods

        /// <summary>
        /// All four requests start before any is awaited, so they run concurrently; after WhenAll
        /// the individual awaits only read finished results. LoadAuthModel runs after all four
        /// fields are assigned because it and its helpers read them together.
        /// </summary>
        private async Task GetAuthSetting()
        {
            var authInfo = _userManagementService.GetAuthenticationService();
            var activeDirInfo = _userManagementService.GetActiveDirectorySetting();
            var emergencyAuthInfo = _userManagementService.GetEmergencyAuthPermission();
            var authorizationRoles = _userManagementService.GetAuthorizationRoles();

            await Task.WhenAll(authInfo, activeDirInfo, emergencyAuthInfo, authorizationRoles);
            _authenticationInfo = await authInfo;
            _activeDirInfo = await activeDirInfo;
            _emergencyAuthInfo = await emergencyAuthInfo;
            _authorizationRoles = await authorizationRoles;

            LoadAuthModel();
        }

        /// <summary>
        /// Parses the stored duration and returns only its hour or minute component; days are not
        /// included, so a span of 1 day, 2 hours and 30 minutes gives 2 or 30.
        /// </summary>
        private static int GetUpTime(string upTime, bool isHour)
        {
            var timeSpan = upTime.ConvertToTimeSpanFromIsoTime();
            return isHour ? timeSpan.Hours : timeSpan.Minutes;
        }

        /// <summary>
        /// Counterpart of the method above: 2 hours and 30 minutes become 150 minutes, which are
        /// formatted with ToXmlString before saving.
        /// </summary>
        private static string GetUpTime(int hour, int minute)
        {
            return TimeSpan.FromMinutes(hour * 60 + minute).ToXmlString();
        }

        /// <summary>
        /// Returns early when no Active Directory setting was fetched. Each setter here raises
        /// CanExecuteChanged on TestConnectionCommand, so the test button reflects the loaded
        /// values; the stored password is decoded before display.
        /// </summary>
        private void LoadActiveDirectoryModel()
        {
            if (_activeDirInfo == null) return;
            Password = string.Empty;
            Host = _activeDirInfo.Host;
            Domain = _activeDirInfo.Domain;
            UseSSL = _activeDirInfo.UseSSL;

            Username = _activeDirInfo.Username;
            Password = _userManagementService.Base64Decode(_activeDirInfo.Password);
        }

        /// <summary>
        /// LocalModeActive and OverrideMode are true when an active entry has the local or
        /// emergency id, and AllowOverrideMode is the opposite of LocalModeActive. RegisterProp
        /// runs last so the baseline holds the values just loaded.
        /// </summary>
        private void LoadAuthModel()
        {
            if (_authenticationInfo == null) return;

            LocalModeActive = _authenticationInfo.Any(v => v.Active && v.Id == LocalAuthId);
            OverrideMode = _authenticationInfo.Any(v => v.Active && v.Id == EmergencyAuthId);
            AllowOverrideMode = !LocalModeActive;

            LoadActiveDirectoryModel();
            LoadEmergencyAuthModel();
            RegisterProp();
        }

        /// <summary>
        /// The stored role is found by comparing each role's Id as a string with
        /// AuthorizationRoleId; with no match SelectedAuthorizationRole becomes null, and
        /// UserRoleList becomes null when no roles were loaded.
        /// </summary>
        private void LoadEmergencyAuthModel()
        {
            if (_emergencyAuthInfo == null) return;
            EmergencyPassword = string.Empty;
            EmergencyPassword = _emergencyAuthInfo.EmergencyPassword;
            UpHourTime = GetUpTime(_emergencyAuthInfo.UpTime, true);
            UpMinTime = GetUpTime(_emergencyAuthInfo.UpTime, false);

            UserRoleList = _authorizationRoles?.Select(v => v.Name).ToList();
            SelectedAuthorizationRole = _authorizationRoles?.FirstOrDefault(v => v.Id.ToString() == _emergencyAuthInfo.AuthorizationRoleId)?.Name;
        }

        /// <summary>
        /// Each closure compares the live property with the value captured here, and the base class
        /// uses them to decide whether the page is dirty. When local mode is active only
        /// LocalModeActive is tracked, so editing the other fields does not mark the page dirty.
        /// </summary>
        private void RegisterProp()
        {
            var localModeActive = LocalModeActive;
            base.RegisterProp(nameof(LocalModeActive), () => LocalModeActive != localModeActive);

            if (localModeActive) return;

            var overrideMode = OverrideMode;
            var host = Host;
            var domain = Domain;
            var useSsl = UseSSL;
            var username = Username;
            var password = Password;
            var emergencyPass = EmergencyPassword;
            var upHourTime = UpHourTime;
            var upMinTime = UpMinTime;
            var selectedRole = SelectedAuthorizationRole;

            base.RegisterProp(nameof(OverrideMode), () => OverrideMode != overrideMode);
            base.RegisterProp(nameof(Host), () => Host != host);
            base.RegisterProp(nameof(Domain), () => Domain != domain);
            base.RegisterProp(nameof(Username), () => Username != username);
            base.RegisterProp(nameof(Password), () => Password != password);
            base.RegisterProp(nameof(EmergencyPassword), () => EmergencyPassword != emergencyPass);
            base.RegisterProp(nameof(UpHourTime), () => UpHourTime != upHourTime);
            base.RegisterProp(nameof(UpMinTime), () => UpMinTime != upMinTime);
            base.RegisterProp(nameof(SelectedAuthorizationRole), () => SelectedAuthorizationRole != selectedRole);
            base.RegisterProp(nameof(UseSSL), () => UseSSL != useSsl);
        }

        /// <summary>
        /// Reverts OverrideMode and the Active Directory and emergency fields to the cached model
        /// without fetching again; LocalModeActive and the change-tracking baseline are left as
        /// they are.
        /// </summary>
        private void ResetActiveDirectorySetting()
        {
            OverrideMode = _authenticationInfo.Any(v => v.Active && v.Id == EmergencyAuthId);
            LoadActiveDirectoryModel();
            LoadEmergencyAuthModel();
        }

        /// <summary>
        /// Returns the service's success flag, which Save uses to decide whether to retake the
        /// baseline and notify listeners.
        /// </summary>
        private async Task<bool> SaveActiveDirSetting()
        {
            var setting = new ActiveDirectory
            {
                Domain = Domain,
                Host = Host,
                Password = _userManagementService.Base64Encode(Username, Password),
                Username = Username,
                UseSSL = UseSSL
            };
   
            return await _userManagementService.UpdateActiveDirectorySetting(setting);
        }

        /// <summary>
        /// Maps the selected role name back to its id, leaving AuthorizationRoleId null when no
        /// role has that name. The rollback target is always the Active Directory mode, and the
        /// hour and minute fields are combined into one duration by GetUpTime.
        /// </summary>
        private async Task<bool> SaveEmergencyAuthSetting()
        {
            var setting = new EmergencyAuthPermission
            {
                AuthorizationRoleId = _authorizationRoles?.FirstOrDefault(v => v.Name == SelectedAuthorizationRole)?.Id.ToString(),
                EmergencyPassword = EmergencyPassword,
                RollbackAuthenticationServiceId = ActiveDirectoryAuthId,
                UpTime = GetUpTime(UpHourTime, UpMinTime)
            };

            return await _userManagementService.UpdateEmergencyAuthPermission(setting);
        }

        #endregion
    }
}

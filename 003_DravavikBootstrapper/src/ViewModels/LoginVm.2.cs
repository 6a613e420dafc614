using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Timers;
using Dravavik.Bootstrapper.Models;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Services;
using Dravavik.Common.UI.ViewModels;

#pragma warning disable CS1591

namespace Dravavik.Bootstrapper.ViewModels
{
    /// <summary>
    /// View model for the sign-in form. Validation messages are kept per property name and exposed
    /// through INotifyDataErrorInfo. AllErrors holds the same messages joined for display.
    /// </summary>
    public class LoginVm : ModuleVmBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Holds the audit logger instance.
        /// </summary>
        private readonly IAuditLogger _auditLogger;

        private IViewService _viewService;

        private bool _isLoginError;

        /// <summary>
        /// Gets or sets the validation text.
        /// </summary>
        /// <value>
        /// The validation text.
        /// </value>
        private string _validationText;

        /// <summary>
        /// The user name backing.
        /// </summary>
        private string _userName;

        /// <summary>
        /// The password backing.
        /// </summary>
        private string _password;

        /// <summary>
        /// The current password backing.
        /// </summary>
        private string _currentPassword;

        /// <summary>
        /// The new password backing.
        /// </summary>
        private string _newPassword;

        /// <summary>
        /// The confirm password backing.
        /// </summary>
        private string _confirmPassword;

        /// <summary>
        /// The server name backing.
        /// </summary>
        private string _serverName;

        /// <summary>
        /// The new server name backing.
        /// </summary>
        private string _newServerName;

        /// <summary>
        /// The new user name backing.
        /// </summary>
        private string _newUserName;

        /// <summary>
        /// The cache client
        /// </summary>
        private ICacheService _cacheService;

        private IAppConfigService _configService;

        /// <summary>
        /// The creds
        /// </summary>
        private UserCreds creds;

        /// <summary>
        /// The is login clicked
        /// </summary>
        private bool isLoginClicked;

        /// <summary>
        /// Login time
        /// </summary>
        private static DateTime _loginTime;

        /// <summary>
        /// Holds the user settings service instance.
        /// </summary>
        private IUserSettingsService _userSettingsService;

        private bool _isOffline;

        private readonly ISystemLogger _logger;

        /// <summary>
        /// Static, so every LoginVm instance shares one lock, and logouts from different instances
        /// run one after another.
        /// </summary>
        private static readonly AsyncLock _syncObj = new AsyncLock();

        /// <summary>
        /// The log out command backing.
        /// </summary>
        private DelegateCommand _logOutCommand;

        /// <summary>
        /// Gets the auto login command.
        /// </summary>
        /// <value>
        /// The auto login command.
        /// </value>
        public DelegateCommand AutoLoginCommand { get; private set; }

        /// <summary>
        /// Gets the login command.
        /// </summary>
        /// <value>
        /// The login command.
        /// </value>
        public DelegateCommand LoginCommand { get; private set; }

        /// <summary>
        /// Gets the log out command.
        /// </summary>
        /// <value>
        /// The log out command.
        /// </value>
        public DelegateCommand LogOutCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _logOutCommand ?? (_logOutCommand = new DelegateCommand(ExecuteLogout));
            }
        }

        private ObservableCollection<string> _serverList;

        /// <summary>
        /// Gets or sets the server list.
        /// </summary>
        /// <value>
        /// The server list.
        /// </value>
        public ObservableCollection<string> ServerList
        {
            get { return _serverList; }
            set { SetProperty(ref _serverList, value); }
        }

        private ObservableCollection<string> _userList;

        /// <summary>
        /// Gets or sets the user list.
        /// </summary>
        /// <value>
        /// The user list.
        /// </value>
        public ObservableCollection<string> UserList
        {
            get { return _userList; }
            set { SetProperty(ref _userList, value); }
        }

        private List<UserCreds> _cacheserverList;

        /// <summary>
        /// Gets or sets the cacheserver list.
        /// </summary>
        /// <value>
        /// The cacheserver list.
        /// </value>
        public List<UserCreds> CacheServerList
        {
            get { return _cacheserverList; }
            set { SetProperty(ref _cacheserverList, value); }
        }

        /// <summary>
        /// Gets the error on entered text box.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// A key exists only while its property has at least one message. ClearErrors removes the
        /// whole entry, and HasErrors relies on that.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errorsByPropertyName = new Dictionary<string, List<string>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginVm"/> class.
        /// </summary>
        public LoginVm(IViewService viewService,
            IAuthService authService,
            ICacheService cacheService,
            ILocaleService localeService,
            IAppConfigService configService,
            IUserSettingsService userSettingsService)
        {
            _userSettingsService = userSettingsService;
            _viewService = viewService;
            _authService = authService;
            _cacheService = cacheService;
            _configService = configService;
            _localeService = localeService;

            _logger = _loggerFactory.GetSystemLogger(Modules.ShellModule);

            SubscribeLocaleChange();

            _userSettingsService?.UserSettingsStream.Subscribe(settings =>
            {
            });

            _authService?.LoginStatusStream.Subscribe(v =>
            {
                // A false value means the session ended. Only a forced manual logout reads the
                // server's error back into the form. Other logouts leave the fields as they are.
                if (!v)
                {
                    RaisePropertyChanged(nameof(ReturnToLastDisplay));
                    HideDialog();
                    HideDialog();
                    if (_authService.LogoutType == SystemLogoutType.ForcedManual)
                    {
                        InvalidateLoginStatus();
                    }
                }
            });

            LoginCommand = new DelegateCommand(DoLogin, CanExecuteLogin);
            AutoLoginCommand = new DelegateCommand(DoAutoLogin);

            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ShellLogger);
            _auditLogger.Register(AuditLogConstants.LoginAuditKeys.Login);
            _auditLogger.Register(AuditLogConstants.LoginAuditKeys.Logout);

            // These cache keys must match the ones written in SaveState.
            var serverList = _cacheService.GetState<List<UserCreds>>("ServerList");

            if (serverList != null)
            {
                CacheServerList = serverList;

                // Distinct compares case-sensitively, so names that differ only in case both
                // appear.
                ServerList = new ObservableCollection<string>(serverList.Select(x => x.ServerName).Distinct());
                UserList = new ObservableCollection<string>(serverList.Select(x => x.UserName).Distinct());
            }

            creds = _cacheService.GetState<UserCreds>("Credentials");
            // Runs after the lists are filled, because GetCredDetails does nothing while
            // ServerList is null.
            GetCredDetails();

            // Tracks server reachability. A false value marks the client offline. When the server
            // is back it signs in again. If that fails, it stays offline so the next true value
            // retries.
            GetAppServerStatus().Subscribe(async v =>
            {
                if (v && _isOffline)
                {
                    var reLoginStatus = await _authService.ReLogin();

                    _isOffline = !reLoginStatus;
                }
                else if (!v)
                {
                    _isOffline = true;
                }
            });
        }

        /// <summary>
        /// Check whether the login can be done or not
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteLogin()
        {
            // This has a side effect: a mismatch adds the message to both password fields, and a
            // match clears them. A blank new password is not checked here; ValidateFields reports
            // it on submit.
            if (ShowPasswordChange)
            {
                if (!string.IsNullOrWhiteSpace(NewPassword) &&
                    !NewPassword.Equals(ConfirmPassword))
                {
                    var errorMessage = _localeService.GetLocaleString("passwords_dont_match_err_msg");

                    AddError(nameof(NewPassword), errorMessage);
                    AddError(nameof(ConfirmPassword), errorMessage);
                    return false;
                }

                ClearErrors(nameof(NewPassword));
                ClearErrors(nameof(ConfirmPassword));
            }

            return true;
        }

        /// <summary>
        /// Gets the cred details.
        /// </summary>
        private void GetCredDetails()
        {
            // Without a cached server list, the fields keep whatever they hold.
            if (ServerList != null)
            {
                UserName = creds?.UserName;
                NewUserName = creds?.UserName;

                Password = string.Empty;
                // Writes the backing field, so neither OnServerNameChanged nor the setter's error
                // clearing runs. NewServerName is set next and passes the server to the config
                // service.
                _serverName = creds?.ServerName;
                NewServerName = creds?.ServerName;
            }
        }
        /// <summary>
        /// Does the auto login.
        /// </summary>
        private void DoAutoLogin()
        {
            if (_userSettingsService?.UserSettings?.LocalSettings != null)
            {
                if (_userSettingsService.UserSettings.LocalSettings.AutoLogin)
                {
                    GlobalState.IsSystemAutoLogin = true;
                    NewUserName = _userSettingsService.UserSettings.LocalSettings.UserName;
                    // The stored password is copied in only for this attempt.
                    Password = _userSettingsService.UserSettings.LocalSettings.Password;

                    if (!string.IsNullOrWhiteSpace(NewUserName) && !string.IsNullOrWhiteSpace(Password))
                    {
                        // DoLogin is async void and returns at its first await. By then the
                        // password has already been passed to the auth service, so clearing it
                        // below does not change this attempt.
                        DoLogin();
                    }

                    Password = string.Empty;
                }
                else
                {
                    // With auto sign-in off, return-to-last-display starts checked.
                    ReturnToLastDisplay = true;
                }
            }
        }

        /// <summary>
        /// Does the login.
        /// </summary>
        private async void DoLogin()
        {
            HasValidationError = false;
            // While set, the name-changed handlers do not copy ServerName or UserName back into
            // the New fields during the assignments below.
            isLoginClicked = true;
            // Reset so that a later false login status is not treated as a forced manual logout,
            // unless the service sets that type again.
            _authService.LogoutType = SystemLogoutType.NoneOrSessionExpired;
            // Sets HasValidationError. Nothing is sent to the server when any field fails.
            ValidateFields();

            // Local and server validation together. Check Validation Error.
            if (!HasValidationError)
            {
                try
                {
                    //Show progress spinner
                    ShowProgressSpinner();

                    //save the last lastdisplay setting before authenticate
                    if (_userSettingsService?.UserSettings?.LocalSettings != null)
                    {
                        // Stored before the call, so it is kept whether or not the sign-in
                        // succeeds.
                        _userSettingsService.UserSettings.LocalSettings.LoginUIReturnToLastDisplay = ReturnToLastDisplay;
                    }

                    bool isSuccess;
                    // In password-change mode the current and new passwords are sent, and Password
                    // is not used.
                    if (ShowPasswordChange)
                    {
                        isSuccess = await _authService.ChangePasswordAndLogin(NewUserName, this.CurrentPassword, this.NewPassword);
                    }
                    else
                    {
                        isSuccess = await _authService.Login(NewUserName, Password);
                    }


                    //Hide progress spinner
                    HideProgressSpinner();

                    if (isSuccess)
                    {
                        //Update the login time
                        _loginTime = DateTime.Now;

                        //raise the audit message
                        await _auditLogger.Log(AuditLogConstants.LoginAuditKeys.Login, AuditLogConstants.LoginEntrytype.Login, AuditLogConstants.LoginAuditOperationType.Login, AuditLogConstants.LoginUserAction.LoginToTheApplication);

                        // Add new server to the list and save password.
                        if (!string.IsNullOrWhiteSpace(NewServerName))
                        {
                            AddNewServers();
                            ServerName = NewServerName;
                        }

                        // Add new user to the list.
                        if (!string.IsNullOrWhiteSpace(NewUserName))
                        {
                            AddNewUsers();
                            UserName = NewUserName;
                        }

                        // Runs after the lists and names are updated, so the cache gets the values
                        // just used.
                        SaveState();
                        this.ShowPasswordChange = false;
                    }
                    else
                    {
                        //Invalidate login status
                        InvalidateLoginStatus();
                    }
                }
                catch (OperationCanceledException)
                {
                    HideProgressSpinner();
                }

                //Clear the password
                if (!ShowPasswordChange)
                {
                    // In password-change mode Password is kept, because ValidateFields still
                    // requires it on the next submit.
                    Password = string.Empty;
                }
            }

            isLoginClicked = false;
        }

        /// <summary>
        /// Executes the logout.
        /// </summary>
        private async void ExecuteLogout()
        {
            try
            {
                // The next visit to the form starts with return-to-last-display checked and auto
                // sign-in off.
                ReturnToLastDisplay = true;
                GlobalState.IsSystemAutoLogin = false;

                // Use lock to avoid different sessions getting logged out when several timeout events happen in close proximity
                await _syncObj.Lock(async () =>
                {
                    // Checked inside the lock. When several logout requests queue up, only the
                    // first writes the audit entry and signs out; the rest find the session
                    // already ended.
                    if (_authService.IsLoggedIn)
                    {
                        //Calculate Timespan to Spending time on Application
                        var loggedInSpan = DateTime.Now - _loginTime;
                        // Only days, hours and minutes are reported. For example, 1 day 2 h 5 min
                        // 40 s gives 1, 2, 5. The start time is set only by a successful DoLogin.
                        var timeSpent = string.Format(AuditLogConstants.LoginUserAction.Logout,
                            _authService.Username, loggedInSpan.Days, loggedInSpan.Hours, loggedInSpan.Minutes);

                        //Raise the audit message
                        await _auditLogger.Log(AuditLogConstants.LoginAuditKeys.Logout, AuditLogConstants.LoginEntrytype.Logout,
                            AuditLogConstants.LoginAuditOperationType.Logout, timeSpent);

                        //Do logout
                        _authService.Logout();
                    }
                });
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Called when [server name changed].
        /// </summary>
        private void OnServerNameChanged()
        {
            // Only names already in the cached list are copied into NewServerName, and never
            // during a sign-in.
            if (CacheServerList != null && !isLoginClicked
              && !string.IsNullOrWhiteSpace(ServerName) && CacheServerList.Any(x => x.ServerName == ServerName))
            {
                NewServerName = ServerName;
            }
        }

        /// <summary>
        /// Called when [user name changed].
        /// </summary>
        private void OnUserNameChanged()
        {
            // Same rule for user names.
            if (CacheServerList != null && !isLoginClicked
              && !string.IsNullOrWhiteSpace(UserName) && CacheServerList.Any(x => x.UserName == UserName))
            {
                NewUserName = UserName;
            }
        }

        /// <summary>
        /// Adds the new servers.
        /// </summary>
        private void AddNewServers()
        {
            // Contains is case-sensitive, so "Srv" and "srv" are kept as separate entries.
            if (ServerList == null)
            {
                ServerList = new ObservableCollection<string>() { NewServerName };
            }
            else if (!ServerList.Contains(NewServerName))
            {
                ServerList.Add(NewServerName);
            }
        }

        /// <summary>
        /// Adds the new users.
        /// </summary>
        private void AddNewUsers()
        {
            if (UserList == null)
            {
                UserList = new ObservableCollection<string>() { NewUserName };
            }
            else if (!UserList.Contains(NewUserName))
            {
                UserList.Add(NewUserName);
            }
        }

        /// <summary>
        /// Saves the state.
        /// </summary>
        private void SaveState()
        {
            // Only the server and user pair is stored as the current credentials, without a
            // password.
            var credNew = new UserCreds()
            {
                UserName = UserName,
                ServerName = ServerName
            };

            _cacheService.SaveState("Credentials", credNew);

            // Read again from the cache rather than from CacheServerList, so the entry is merged
            // with what is stored now.
            var serverList = _cacheService.GetState<List<UserCreds>>("ServerList") ?? new List<UserCreds>();

            // Matching ignores case. "SRV1"/"Admin" updates an entry stored as "srv1"/"admin"
            // instead of adding a second one.
            var user = serverList.FirstOrDefault(x =>
                string.Equals(x.ServerName, ServerName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.UserName, UserName, StringComparison.OrdinalIgnoreCase));

            if (user == null)
            {
                user = new UserCreds()
                {
                    ServerName = ServerName,
                    UserName = UserName
                };
                serverList.Add(user);
            }
            else
            {
                // Any password stored on an existing entry is removed. New entries are created
                // without one.
                user.Password = null;
            }

            _cacheService.SaveState("ServerList", serverList);
            _cacheService.SaveState("SelectedServer", ServerName);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is login error.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is login error; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoginError
        {
            get
            {
                return _isLoginError;
            }
            set
            {
                SetProperty(ref _isLoginError, value);
            }
        }

        /// <summary>
        /// Gets or sets the validation text.
        /// </summary>
        /// <value>
        /// The validation text.
        /// </value>
        public string ValidationText
        {
            get
            {
                return _validationText;
            }
            set
            {
                SetProperty(ref _validationText, value);
            }
        }

        #region Login Form Bindings

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>
        /// The user name.
        /// </value>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (!string.IsNullOrWhiteSpace(UserName))
                {
                    ClearErrors(nameof(UserName));
                }
                SetProperty(ref _userName, value);
                OnUserNameChanged();
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get { return _password; }
            set
            {
                if (Password != null)
                {
                    ClearErrors(nameof(Password));
                }
                SetProperty(ref _password, value);
            }
        }

        /// <summary>
        /// Gets or sets the current password.
        /// </summary>
        /// <value>
        /// The current password.
        /// </value>
        public string CurrentPassword
        {
            get { return _currentPassword; }
            set
            {
                if (CurrentPassword != null)
                {
                    ClearErrors(nameof(CurrentPassword));
                }

                SetProperty(ref _currentPassword, value);
            }
        }

        /// <summary>
        /// Gets or sets the new password.
        /// </summary>
        /// <value>
        /// The new password.
        /// </value>
        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                if (NewPassword != null)
                {
                    ClearErrors(nameof(NewPassword));
                }
                SetProperty(ref _newPassword, value);

                // Runs CanExecuteLogin again, which updates the mismatch messages while typing.
                LoginCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the confirm password.
        /// </summary>
        /// <value>
        /// The confirm password.
        /// </value>
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (ConfirmPassword != null)
                {
                    ClearErrors(nameof(ConfirmPassword));
                }
                SetProperty(ref _confirmPassword, value);

                LoginCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>
        /// The name of the server.
        /// </value>
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    ClearErrors(nameof(ServerName));
                }
                SetProperty(ref _serverName, value);
                OnServerNameChanged();
            }
        }

        /// <summary>
        /// Gets or sets the new name of the server.
        /// </summary>
        /// <value>
        /// The new name of the server.
        /// </value>
        public string NewServerName
        {
            get { return _newServerName; }
            set
            {
                // Either server field satisfies validation, so a non-blank value clears the
                // ServerName error.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ClearErrors(nameof(ServerName));
                }

                // The callback runs only when the value actually changes, so setting the same
                // server again does not call UpdateServer.
                SetProperty(ref _newServerName, value, () => { _configService.UpdateServer(value); });
            }
        }

        /// <summary>
        /// Gets or sets the new name of the user.
        /// </summary>
        /// <value>
        /// The new name of the user.
        /// </value>
        public string NewUserName
        {
            get { return _newUserName; }
            set
            {
                // Messages for the user are kept under UserName, the key that ValidateFields uses.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ClearErrors(nameof(UserName));
                }
                SetProperty(ref _newUserName, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [return to last display].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [return to last display]; otherwise, <c>false</c>.
        /// </value>
        public bool ReturnToLastDisplay
        {
            get { return _returnToLastDisplay; }
            set
            {
                SetProperty(ref _returnToLastDisplay, value);
            }
        }

        #endregion

        #region Property Validation

        /// <summary>
        /// The return to last display backing.
        /// </summary>
        private bool _returnToLastDisplay;

        /// <summary>
        /// The show password change backing.
        /// </summary>
        private bool _showPasswordChange;

        /// <summary>
        /// The enforce complex password backing.
        /// </summary>
        private bool _enforceComplexPassword;

        /// <summary>
        /// Gets or sets a value indicating whether [show password change].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show password change]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowPasswordChange
        {
            get { return _showPasswordChange; }
            set { SetProperty(ref _showPasswordChange, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enforce complex password].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enforce complex password]; otherwise, <c>false</c>.
        /// </value>
        public bool EnforceComplexPassword
        {
            get { return _enforceComplexPassword; }
            set { SetProperty(ref _enforceComplexPassword, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has errors; otherwise, <c>false</c>.
        /// </value>
        public bool HasErrors
        {
            get { return _errorsByPropertyName.Any(); }
        }

        /// <summary>
        /// Gets the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!_errorsByPropertyName.ContainsKey(propertyName))
            {
                // Null tells the binding there are no errors for this property.
                return null;
            }
            return _errorsByPropertyName[propertyName];
        }

        /// <summary>
        /// Raises the <see cref="ErrorsChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnErrorsChanged(string propertyName)
        {
            // AllErrors is rebuilt before the event is raised, so handlers read the current
            // summary.
            UpdateAllErrors();
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Validates the form fields.
        /// </summary>
        private void ValidateFields()
        {
            ClearErrors(nameof(UserName));
            ClearErrors(nameof(Password));
            ClearErrors(nameof(CurrentPassword));
            ClearErrors(nameof(NewPassword));
            ClearErrors(nameof(ConfirmPassword));
            ClearErrors(nameof(ServerName));

            // Either the selected or the typed name is enough. The same holds for the server
            // below.
            if (string.IsNullOrWhiteSpace(UserName) && string.IsNullOrWhiteSpace(NewUserName))
            {
                HasValidationError = true;
                AddError(nameof(UserName), _localeService.GetLocaleString("enter_login_name_msg"));
            }

            // Required even in password-change mode, where the sign-in call does not send it.
            if (string.IsNullOrWhiteSpace(Password))
            {
                HasValidationError = true;
                AddError(nameof(Password), _localeService.GetLocaleString("enter_password_msg"));
            }

            if (string.IsNullOrWhiteSpace(ServerName) && string.IsNullOrWhiteSpace(NewServerName))
            {
                HasValidationError = true;
                AddError(nameof(ServerName), _localeService.GetLocaleString("enter_server_details"));
            }

            // Set errors if password fields are empty
            if (ShowPasswordChange)
            {
                if (string.IsNullOrWhiteSpace(CurrentPassword))
                {
                    HasValidationError = true;
                    AddError(nameof(CurrentPassword), _localeService.GetLocaleString("please_enter_current_password_msg"));
                }

                if (string.IsNullOrWhiteSpace(NewPassword))
                {
                    HasValidationError = true;
                    AddError(nameof(NewPassword), _localeService.GetLocaleString("enter_new_password_msg"));
                }

                // A mismatch is reported only once the confirmation is filled in, and the message
                // goes to both fields.
                if (string.IsNullOrWhiteSpace(ConfirmPassword))
                {
                    HasValidationError = true;
                    AddError(nameof(ConfirmPassword), _localeService.GetLocaleString("re_enter_new_password_msg"));
                }
                else if (!string.IsNullOrWhiteSpace(NewPassword)
                    && !NewPassword.Equals(ConfirmPassword))
                {
                    HasValidationError = true;
                    var errorMessage = _localeService.GetLocaleString("passwords_dont_match_err_msg");
                    AddError(nameof(NewPassword), errorMessage);
                    AddError(nameof(ConfirmPassword), errorMessage);
                }
            }
        }

        /// <summary>
        /// Invalidate Login status
        /// </summary>
        private void InvalidateLoginStatus()
        {
            // Earlier messages are cleared first, so only the reason for this failure is shown.
            ClearErrors(nameof(UserName));
            ClearErrors(nameof(Password));
            ClearErrors(nameof(CurrentPassword));
            ClearErrors(nameof(NewPassword));
            ClearErrors(nameof(ConfirmPassword));
            ClearErrors(nameof(ServerName));

            string error = _authService.ErrorMessage;

            // These three statuses switch to the password-change form with empty fields instead of
            // showing an error.
            if (_authService.LoginResponse?.Status == Status.MustChangePassword ||
                _authService.LoginResponse?.Status == Status.PasswordExpired ||
                _authService.LoginResponse?.Status == Status.NotificationMessage)
            {
                ShowPasswordChange = true;

                NewPassword = ConfirmPassword = CurrentPassword = string.Empty;

                // A missing response or array compares as false, so the loop is skipped.
                if (_authService.LoginResponse?.LstPswdStatus?.Length > 0)
                {
                    // Each item overwrites the flag, so only the last status decides. For example,
                    // [PasswordComplex, other] leaves it false.
                    foreach (var item in _authService.LoginResponse?.LstPswdStatus)
                    {
                        EnforceComplexPassword = item == LastPasswordStatus.PasswordComplex;
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(error))
            {
                // When the service gives no message, a generic text goes on both user name and
                // password.
                error = _localeService.GetLocaleString("incorrect_username_or_password");
                AddError(nameof(UserName), error);
                AddError(nameof(Password), error);
            }
            else
            {
                // The service message becomes a locale key; "Server Not Found" becomes
                // "server_not_found". If no translation comes back, the raw message is shown under
                // ServerName.
                string errKey = error.ToLowerInvariant().Replace(' ', '_');
                var localizedError = _localeService.GetLocaleString(errKey);

                AddError(nameof(ServerName), !string.IsNullOrWhiteSpace(localizedError) ? localizedError : error);
            }
        }

        /// <summary>
        /// Adds the error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="error">The error.</param>
        private void AddError(string propertyName, string error)
        {
            if (!_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName[propertyName] = new List<string>();
            }

            // The same text is kept at most once per property. The event is raised only when
            // something was added.
            if (!_errorsByPropertyName[propertyName].Contains(error))
            {
                _errorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Clears the errors.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void ClearErrors(string propertyName)
        {
            // No event is raised when the property had no errors.
            if (_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Updates the all errors.
        /// </summary>
        private void UpdateAllErrors()
        {
            // Join All Errors into String with NewLine
            AllErrors = string.Empty;
            var errors = new List<string>();
            foreach (var item in _errorsByPropertyName.Values)
            {
                errors.AddRange(item);
            }
            // Messages shared by several properties, such as the mismatch text on both password
            // fields, appear only once.
            AllErrors = string.Join(Environment.NewLine, errors.Distinct()); //Errors may contains duplicates
        }
        private bool hasValidationError;
        private string allErrors;

        /// <summary>
        /// Has Validation error
        /// </summary>
        public bool HasValidationError
        {
            get { return hasValidationError; }
            set { hasValidationError = value; }
        }

        /// <summary>
        /// All errors
        /// </summary>
        public string AllErrors
        {
            get { return allErrors; }
            set { SetProperty(ref allErrors, value); }
        }
        #endregion
    }
}

/*
 * Drives the login screen. It validates the entered server, user and password fields, then asks
 * the auth service either to log in or to change an expired password and log in, and it writes
 * login and logout audit entries. Known server and user names are loaded from the cache service
 * and saved back to it with passwords stripped, and they feed the ServerList and UserList pick
 * lists. Validation messages live in a per-property dictionary exposed through
 * INotifyDataErrorInfo, and every change to it also rebuilds the AllErrors summary. After
 * construction, streams from the auth service, the settings provider and the server status feed
 * back into the same state, including a re-login when the server returns after being offline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Text;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Services;
using Dravavik.Common.UI.ViewModels;
using Prism.Commands;

namespace Dravavik.Bootstrapper.ViewModels;

public class LoginVm : ModuleVmBase, INotifyDataErrorInfo
    {
        private readonly IAuditLogger _auditLogger;
        private IViewService _viewService;
        private bool _isLoginError;
        private string _validationText;
        private string _userName;
        private string _password;
        private string _currentPassword;
        private string _newPassword;
        private string _confirmPassword;
        private string _serverName;
        private string _newServerName;
        private string _newUserName;
        private readonly ICacheService _cacheService;
        private readonly IAppConfigService _configService;
        private readonly UserCreds _creds;
        /// <summary>
        /// True while DoLogin runs, which stops the ServerName and UserName setters from copying
        /// into NewServerName and NewUserName.
        /// </summary>
        private bool _isLoginClicked;
        /// <summary>
        /// Static, so it is shared by all instances: set on each successful login and read at
        /// logout to work out the session length.
        /// </summary>
        private static DateTime _loginTime;
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Static, so logouts from any instance run one at a time.
        /// </summary>
        private static readonly AsyncLock _syncObj = new();
        /// <summary>
        /// Set when the server status stream reports the server down, and cleared only when a
        /// re-login succeeds.
        /// </summary>
        private bool _isOffline;
        private readonly ISystemLogger _logger;
        private DelegateCommand _logOutCommand;
        private DelegateCommand _allClearCommand;
        private ObservableCollection<string> _serverList;
        private ObservableCollection<string> _userList;
        private List<UserCreds> _cacheServerList;
        private bool _returnToLastDisplay;
        private bool _showPasswordChange;
        private bool _enforceComplexPassword;
        private string _allErrors;
        /// <summary>
        /// Validation messages keyed by property name; a key exists only while it holds at least
        /// one message, because ClearErrors removes the whole entry.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errorsByPropertyName = new Dictionary<string, List<string>>();
        public DelegateCommand AutoLoginCommand { get; private set; }

        public DelegateCommand LoginCommand { get; }

        public DelegateCommand LogOutCommand
        {
            get { return _logOutCommand ??= new DelegateCommand(ExecuteLogout); }
        }

        public DelegateCommand AllClearCommand
        {
            get
            {
                // Enabled only while ServerList has at least one entry; changing the collection
                // does not re-query this, so callers raise CanExecuteChanged after each change.
                return _allClearCommand ??= new DelegateCommand(ExecuteAllClearCommand,
                    () =>
                    {
                        return ServerList?.Count > 0;
                    });
            }
        }

        public ObservableCollection<string> ServerList
        {
            get => _serverList;
            set => SetProperty(ref _serverList, value);
        }

        public ObservableCollection<string> UserList
        {
            get => _userList;
            set => SetProperty(ref _userList, value);
        }

        public List<UserCreds> CacheServerList
        {
            get => _cacheServerList;
            set => SetProperty(ref _cacheServerList, value);
        }

        public LoginVm(IViewService viewService,
            IAuthService authService,
            ICacheService cacheService,
            ILocaleService localeService,
            IAppConfigService configService,
            IUserSettingsService userSettingsService,
            IAppSettingsProvider appSettingsProvider)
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
                // On logout, dialogs are hidden, and for a user-initiated logout the error state
                // is rebuilt from the auth service's last response.
                if (v == false)
                {
                    RaisePropertyChanged(nameof(ReturnToLastDisplay));
                    HideDialog(null);
                    HideDialog(null);
                    if (_authService.LogoutType == SystemLogoutType.UserInitiated)
                    {
                        InvalidateLoginStatus();
                    }
                }
            });

            // CanExecuteLogin is re-queried whenever NewPassword or ConfirmPassword changes,
            // because their setters raise CanExecuteChanged.
            LoginCommand = new DelegateCommand(DoLogin, CanExecuteLogin);
            AutoLoginCommand = new DelegateCommand(DoAutoLogin);

            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ShellLogger);
            _auditLogger.Register(AuditLogConstants.LoginAuditKeys.Login);
            _auditLogger.Register(AuditLogConstants.LoginAuditKeys.Logout);


            // Cached server/user pairs seed both pick lists, each reduced with a case-sensitive
            // Distinct; e.g. the entries srv1/alice and srv1/bob give one server and two users.
            var cachedServers = _cacheService.GetState<List<UserCreds>>("ServerList", false);
            if (cachedServers != null)
            {
                CacheServerList = cachedServers;
                ServerList = new ObservableCollection<string>(cachedServers.Select(x => x.ServerName).Distinct());
                UserList = new ObservableCollection<string>(cachedServers.Select(x => x.UserName).Distinct());
                AllClearCommand?.RaiseCanExecuteChanged();
            }

            // Last saved credentials; GetCredDetails copies them into the fields only when a
            // cached server list was found.
            _creds = _cacheService.GetState<UserCreds>("Credentials", false);
            GetCredDetails();
            appSettingsProvider.AppSettingsStream.Subscribe(v =>
            {
                // A configured server is used only when there are no cached servers. The field is
                // set directly, which skips the ServerName setter's hooks, while NewServerName
                // goes through its setter and passes the value to the config service when it
                // changes.
                if (ServerList == null || !ServerList.Any())
                {
                    if (!string.IsNullOrWhiteSpace(v.Server))
                    {
                        _serverName = v.Server;
                        NewServerName = v.Server;
                    }
                }
            });
            // A false value marks the view model offline, and the next true value while offline
            // triggers a re-login; if that re-login fails, it stays offline. A true value while
            // online does nothing.
            GetAppServerStatus().Subscribe(async v =>
                                      {
                                          if (v && _isOffline)
                                          {
                                              var reLogin = await _authService.ReLogin();
                                              _isOffline = !reLogin;
                                          }
                                          else if (!v)
                                          {
                                              _isOffline = true;
                                          }
                                      }
                                  );
        }

        /// <summary>
        /// Besides answering CanExecute, this adds or clears the mismatch errors, so the errors
        /// update as the user types. Example: NewPassword abc with ConfirmPassword abd adds the
        /// mismatch message to both and disables login. A blank NewPassword never counts as a
        /// mismatch, and outside password-change mode this always returns true.
        /// </summary>
        private bool CanExecuteLogin()
        {
            if (ShowPasswordChange)
            {
                var mismatch = false;
                if (!string.IsNullOrWhiteSpace(NewPassword) && !NewPassword.Equals(ConfirmPassword))
                {
                    mismatch = true;
                }

                if (mismatch)
                {
                    var msg = _localeService.GetLocaleString("passwords_dont_match_err_msg");
                    AddError(nameof(NewPassword), msg);
                    AddError(nameof(ConfirmPassword), msg);
                    return false;
                }

                ClearErrors(nameof(NewPassword));
                ClearErrors(nameof(ConfirmPassword));
            }
            return true;
        }

        /// <summary>
        /// Runs once from the constructor, after the cache load, so ServerList is non-null only
        /// when cached servers were found. Password is always blanked here.
        /// </summary>
        private void GetCredDetails()
        {
            if (ServerList != null)
            {
                UserName = _creds?.UserName;
                NewUserName = _creds?.UserName;
                Password = string.Empty;
                _serverName = _creds?.ServerName;
                NewServerName = _creds?.ServerName;
            }
        }

        /// <summary>
        /// With AutoLogin on, it fills the name and password from local settings and logs in only
        /// when both are non-blank. With AutoLogin off, only ReturnToLastDisplay is set, and with
        /// no local settings nothing happens.
        /// </summary>
        private void DoAutoLogin()
        {
            if (_userSettingsService?.UserSettings?.LocalSettings != null)
            {
                if (_userSettingsService.UserSettings.LocalSettings.AutoLogin)
                {
                    GlobalState.IsSystemAutoLogin = true;
                    NewUserName = _userSettingsService.UserSettings.LocalSettings.UserName;
                    Password = _userSettingsService.UserSettings.LocalSettings.Password;
                    if (!string.IsNullOrWhiteSpace(NewUserName) && !string.IsNullOrWhiteSpace(Password))
                    {
                        // DoLogin is async void and returns at its first pending await, after the
                        // passwords have already been read for the auth call, so blanking Password
                        // on the next line does not affect this attempt.
                        DoLogin();
                    }

                    Password = string.Empty;
                }
                else
                {
                    ReturnToLastDisplay = true;
                }
            }
        }

        /// <summary>
        /// Validates, then either changes the password and logs in, or logs in plainly, depending
        /// on ShowPasswordChange. On success it records the login time and an audit entry, adds the
        /// entered server and user to the pick lists, copies them into ServerName and UserName, and
        /// saves them to the cache. On failure InvalidateLoginStatus turns the auth response into
        /// field errors or opens the password-change form. Because the method is async void, any
        /// other exception is caught here and only hides the spinner and resets the click flag.
        /// </summary>
        private async void DoLogin()
        {
            try
            {
                HasValidationError = false;
                _isLoginClicked = true;
                // Cleared before each attempt; the LoginStatusStream handler rebuilds errors only
                // while this is UserInitiated.
                _authService.LogoutType = SystemLogoutType.NotApplicable;
                ValidateFields();
                if (!HasValidationError)
                {
                    try
                    {
                        ShowProgressSpinner();
                        if (_userSettingsService?.UserSettings?.LocalSettings != null)
                        {
                            // Stored on the local settings whatever the outcome of the attempt.
                            _userSettingsService.UserSettings.LocalSettings.LoginUIReturnToLastDisplay = ReturnToLastDisplay;
                        }
                        bool isLoggedIn;
                        if (ShowPasswordChange)
                        {
                            // In password-change mode the old password comes from CurrentPassword,
                            // not Password.
                            isLoggedIn = await _authService.ChangePasswordAndLogin(NewUserName, CurrentPassword,
                                NewPassword);
                        }
                        else
                        {
                            isLoggedIn = await _authService.Login(NewUserName, Password);
                        }

                        HideProgressSpinner();
                        if (isLoggedIn)
                        {
                            _loginTime = DateTime.Now;
                            await _auditLogger.Log(AuditLogConstants.LoginAuditKeys.Login, AuditLogConstants.LoginEntrytype.Login,
                                AuditLogConstants.LoginAuditOperationType.Login,
                                AuditLogConstants.LoginUserAction.LoginToTheApplication);
                            // Blank entries are neither added to the lists nor copied, in which
                            // case SaveState stores the earlier ServerName or UserName.
                            if (!string.IsNullOrWhiteSpace(NewServerName))
                            {
                                AddNewServers();
                                ServerName = NewServerName;
                            }

                            if (!string.IsNullOrWhiteSpace(NewUserName))
                            {
                                AddNewUsers();
                                UserName = NewUserName;
                            }

                            SaveState();
                            // Closing the password form here lets the Password clear below run
                            // after a successful change as well.
                            ShowPasswordChange = false;
                        }
                        else
                        {
                            InvalidateLoginStatus();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled attempt shows no error, and the fields stay as they were
                        // apart from the Password clear below.
                        HideProgressSpinner();
                    }
                    
                    // Password is kept while the password-change form is showing, because
                    // ValidateFields still requires it in that mode.
                    if (!ShowPasswordChange)
                    {
                        Password = string.Empty;
                    }
                }

                _isLoginClicked = false;
            }
            catch (Exception)
            {
                HideProgressSpinner();
                _isLoginClicked = false;
            }
        }

        /// <summary>
        /// The IsLoggedIn check, the audit entry and the Logout call of one request all run under
        /// the static lock, so they finish before another request makes its check. Cancellation is
        /// ignored.
        /// </summary>
        private async void ExecuteLogout()
        {
            try
            {
                ReturnToLastDisplay = true;
                GlobalState.IsSystemAutoLogin = false;
                await _syncObj.Lock(async () =>
                {
                    if (_authService.IsLoggedIn)
                    {
                        // Example: login at 09:00 and logout at 11:35 on the same day gives 0
                        // days, 2 hours and 35 minutes; seconds are dropped.
                        var elapsed = DateTime.Now - _loginTime;
                        var userAction =
                            string.Format(AuditLogConstants.LoginUserAction.Logout,
                                _authService.Username, elapsed.Days, elapsed.Hours, elapsed.Minutes);
                        await _auditLogger.Log(AuditLogConstants.LoginAuditKeys.Logout, 
                            AuditLogConstants.LoginEntrytype.Logout, AuditLogConstants.LoginAuditOperationType.Logout, 
                            userAction);
                        _authService.Logout();
                    }
                });
            }
            catch (OperationCanceledException)
            {
            }
        }
        
        /// <summary>
        /// Keeps NewServerName in step when the user picks a server, except during a login, where
        /// DoLogin itself sets ServerName from NewServerName. Blank values are not copied, so
        /// clearing ServerName leaves NewServerName unchanged.
        /// </summary>
        private void OnServerNameChanged()
        {
            if (!_isLoginClicked)
            {
                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    NewServerName = ServerName;
                }
            }
        }

        private void OnUserNameChanged()
        {
            // Same rule as for the server: no copy during a login, and no copy of a blank name.
            if (!_isLoginClicked)
            {
                if (!string.IsNullOrWhiteSpace(UserName))
                {
                    NewUserName = UserName;
                }
            }
        }

        /// <summary>
        /// Creates the list on first use and otherwise appends only names not already in it.
        /// Contains compares ordinally, so names that differ only in case are listed separately.
        /// </summary>
        private void AddNewServers()
        {
            if (ServerList == null)
            {
                ServerList = new ObservableCollection<string> { NewServerName };
            }
            else
            {
                if (!ServerList.Contains(NewServerName))
                {
                    ServerList.Add(NewServerName);
                }
            }

            // Re-queries AllClearCommand, which becomes enabled once the list has an entry.
            AllClearCommand?.RaiseCanExecuteChanged();
        }

        private void AddNewUsers()
        {
            if (UserList == null)
            {
                UserList = new ObservableCollection<string> { NewUserName };
            }
            else
            {
                if (!UserList.Contains(NewUserName))
                {
                    UserList.Add(NewUserName);
                }
            }
            
        }

        /// <summary>
        /// Removes all three cache entries that SaveState writes; the caller clears the in-memory
        /// lists.
        /// </summary>
        private void ClearState()
        {
            _cacheService.DeleteState<UserCreds>("Credentials", false);
            _cacheService.DeleteState<List<UserCreds>>("ServerList", false);
            _cacheService.DeleteState<string>("SelectedServer", false);
        }
        
        /// <summary>
        /// Writes the current pair as the last used credentials, then merges it into the cached
        /// list. Matching ignores case, so a cached srv1/alice and a login as SRV1/Alice add no new
        /// entry. Every entry's Password is set to null before saving.
        /// </summary>
        private void SaveState()
        {
            _cacheService.SaveState("Credentials",
                new UserCreds
                {
                    UserName = UserName,
                    ServerName = ServerName
                }, false);

            var creds = _cacheService.GetState<List<UserCreds>>("ServerList", false) ?? new List<UserCreds>();
            var item = creds.FirstOrDefault(x => string.Equals(x.ServerName, ServerName, StringComparison.OrdinalIgnoreCase) &&
                                  string.Equals(x.UserName, UserName, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                creds.Add(new UserCreds
                {
                    ServerName = ServerName,
                    UserName = UserName
                });
            }

            foreach (var entry in creds)
            {
                entry.Password = null;
            }
            
            _cacheService.SaveState("ServerList", creds, false);
            // Also stored on its own as the selected server.
            _cacheService.SaveState("SelectedServer", ServerName, false);
        }

        public bool IsLoginError
        {
            get => _isLoginError;
            set => SetProperty(ref _isLoginError, value);
        }

        public string ValidationText
        {
            get => _validationText;
            set => SetProperty(ref _validationText, value);
        }

        public string UserName
        {
            get => _userName;
            // Null is ignored, so the field cannot be set to null. Errors are cleared only when
            // the value being replaced is non-blank.
            set
            {
                if (value == null)
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(UserName))
                {
                    ClearErrors(nameof(UserName));
                }
                SetProperty(ref _userName, value);
                OnUserNameChanged();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                
                // Clears errors whenever a previous value exists; unlike UserName, it accepts
                // null.
                if (Password != null)
                {
                    ClearErrors(nameof(Password));
                }
                
                SetProperty(ref _password, value);
            }
        }
        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                if (CurrentPassword != null)
                {
                    ClearErrors(nameof(CurrentPassword));
                }
                SetProperty(ref _currentPassword, value);
            }
        }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                if (NewPassword != null)
                {
                    ClearErrors(nameof(NewPassword));
                }
                SetProperty(ref _newPassword, value);
                // Re-runs CanExecuteLogin, which re-checks this value against ConfirmPassword.
                LoginCommand?.RaiseCanExecuteChanged();
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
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

        public string ServerName
        {
            get => _serverName;
            // Null is ignored. A blank value is stored but leaves existing ServerName errors, and
            // OnServerNameChanged then copies only non-blank values into NewServerName.
            set
            {
                if (value == null)
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ClearErrors(nameof(ServerName));
                }
                SetProperty(ref _serverName, value);
                OnServerNameChanged();
            }
        }

        public string NewServerName
        {
            get => _newServerName;
            set
            {
                // ServerName is the error key for both server fields, so a non-blank NewServerName
                // clears the server errors.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ClearErrors(nameof(ServerName));
                }
                // The callback passes the new value to the config service only when the value
                // actually changes.
                SetProperty(ref _newServerName, value,
                    () =>
                    {
                        _configService.UpdateServer(value);
                    });
            }
        }

        public string NewUserName
        {
            get => _newUserName;
            set
            {
                // Errors for the typed name are filed under UserName, so a non-blank value clears
                // them.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    ClearErrors(nameof(UserName));
                }
                SetProperty(ref _newUserName, value);
            }
        }

        public bool ReturnToLastDisplay
        {
            get => _returnToLastDisplay;
            set => SetProperty(ref _returnToLastDisplay, value);
        }

        public bool ShowPasswordChange
        {
            get => _showPasswordChange;
            set => SetProperty(ref _showPasswordChange, value);
        }
        public bool EnforceComplexPassword
        {
            get => _enforceComplexPassword;
            set => SetProperty(ref _enforceComplexPassword, value);
        }

        

        #region Login Validation

        /// <summary>
        /// True while any property holds a message. It is separate from HasValidationError, which
        /// only the validation methods and DoLogin set.
        /// </summary>
        public bool HasErrors => _errorsByPropertyName.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null for a property with no messages, because ClearErrors removes the key
            // entirely.
            return _errorsByPropertyName.GetValueOrDefault(propertyName);
        }

        private void OnErrorsChanged(string propertyName)
        {
            // AllErrors is rebuilt before ErrorsChanged fires, so handlers already see the updated
            // summary.
            UpdateAllErrors();
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        private void ValidateFields()
        {
            // Clear all existing validation errors
            ClearErrors(nameof(UserName));
            ClearErrors(nameof(Password));
            ClearErrors(nameof(CurrentPassword));
            ClearErrors(nameof(NewPassword));
            ClearErrors(nameof(ConfirmPassword));
            ClearErrors(nameof(ServerName));

            // Names and servers pass if either the picked value or the typed New value is
            // non-blank; e.g. a blank UserName with NewUserName bob passes.
            if (string.IsNullOrWhiteSpace(UserName) && string.IsNullOrWhiteSpace(NewUserName))
            {
                HasValidationError = true;
                AddError(nameof(UserName),
                    _localeService.GetLocaleString("enter_login_name_msg"));
            }

            // Password is required in every mode, including password change.
            if (string.IsNullOrWhiteSpace(Password))
            {
                HasValidationError = true;
                AddError(nameof(Password),
                    _localeService.GetLocaleString("enter_password_msg"));
            }
            
            if (string.IsNullOrWhiteSpace(ServerName) && string.IsNullOrWhiteSpace(NewServerName))
            {
                HasValidationError = true;
                AddError(nameof(ServerName),
                    _localeService.GetLocaleString("enter_server_details"));
            }
            
            if (ShowPasswordChange)
            {
                if (string.IsNullOrWhiteSpace(CurrentPassword))
                {
                    HasValidationError = true;
                    AddError(nameof(CurrentPassword),
                        _localeService.GetLocaleString("please_enter_current_password_msg"));
                }
                
                if (string.IsNullOrWhiteSpace(NewPassword))
                {
                    HasValidationError = true;
                    AddError(nameof(NewPassword),
                        _localeService.GetLocaleString("enter_new_password_msg"));
                }
                
                if (string.IsNullOrWhiteSpace(ConfirmPassword))
                {
                    HasValidationError = true;
                    AddError(nameof(ConfirmPassword),
                        _localeService.GetLocaleString("re_enter_new_password_msg"));
                }
                else if (!string.IsNullOrWhiteSpace(NewPassword))
                {
                    if (!NewPassword.Equals(ConfirmPassword))
                    {
                        HasValidationError = true;
                        var msg = _localeService.GetLocaleString("passwords_dont_match_err_msg");
                        AddError(nameof(NewPassword), msg);
                        AddError(nameof(ConfirmPassword), msg);
                    }
                    else if (EnforceComplexPassword)
                    {
                        ValidateComplexRules(NewPassword);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every failing rule into one newline-separated message rather than stopping at
        /// the first. Length must be 8 to 20 characters inclusive. Example: Secret12 passes the
        /// length, upper, lower and digit checks but has none of the listed special characters, so
        /// one line is produced. A password equal to NewUserName, ignoring case, also fails.
        /// </summary>
        private void ValidateComplexRules(string password)
        {
            var sbErr = new StringBuilder();
            if (password.Length < 8)
            {
                sbErr.AppendLine(_localeService.GetLocaleString("Pswd_Minimum_Length"));
            }

            if (password.Length > 20)
            {
                sbErr.AppendLine(_localeService.GetLocaleString("Pswd_Maximum_Length"));
            }

            if (!password.Any(char.IsUpper))
            {
                sbErr.AppendLine(_localeService.GetLocaleString("Upper_Case_Letter"));
            }

            if (!password.Any(char.IsLower))
            {
                sbErr.AppendLine(_localeService.GetLocaleString("Lower_Case_Letter"));
            }

            if (!password.Any(char.IsDigit))
            {
                sbErr.AppendLine(_localeService.GetLocaleString("No_Digit_In_Pswd"));
            }

            if (password.All(c => !"!@#$%^*<>?:”".Contains(c)))
            {
                sbErr.AppendLine(_localeService.GetLocaleString("No_Special_Char_In_Pswd"));
            }

            if (password.EqualsIgnoreCase(NewUserName))
            {
                sbErr.AppendLine(_localeService.GetLocaleString("UserName_And_Pswd_Stay_Same"));
            }

            var allErrors = sbErr.ToString();
            if (!string.IsNullOrWhiteSpace(allErrors))
            {
                HasValidationError = true;
                // The combined message is filed under ServerName, so GetErrors returns it for
                // ServerName and it is included in AllErrors.
                AddError(nameof(ServerName), allErrors);
            }

        }
        #endregion

        /// <summary>
        /// Blanks ServerName and UserName, empties both pick lists and deletes the cache entries.
        /// NewServerName and NewUserName stay as typed, because the change hooks skip blank values,
        /// and CacheServerList is left untouched.
        /// </summary>
        private void ExecuteAllClearCommand()
        {
            ServerName = string.Empty;
            UserName = string.Empty;
            ServerList?.Clear();
            UserList?.Clear();
            AllClearCommand?.RaiseCanExecuteChanged();
            ClearState();
        }

        /// <summary>
        /// Set to true by validation failures and reset only at the start of DoLogin.
        /// </summary>
        public bool HasValidationError { get; set; }

        /// <summary>
        /// Called after a failed login or a user-initiated logout. It clears all field errors, then
        /// either opens the password-change form for the three password-expiry statuses or files
        /// the failure message.
        /// </summary>
        private void InvalidateLoginStatus()
        {
            ClearErrors(nameof(UserName));
            ClearErrors(nameof(Password));
            ClearErrors(nameof(CurrentPassword));
            ClearErrors(nameof(NewPassword));
            ClearErrors(nameof(ConfirmPassword));
            ClearErrors(nameof(ServerName));
            var msg = _authService.ErrorMessage;
            if (_authService.LoginResponse?.Status == Status.MustChangePassword ||
                _authService.LoginResponse?.Status == Status.PasswordExpired ||
                _authService.LoginResponse?.Status == Status.PasswordExpired_AccountAccessMoreThanSixMonth)
            {
                ShowPasswordChange = true;
                // Blanks all three password fields so the form starts empty.
                NewPassword = ConfirmPassword = CurrentPassword = string.Empty;
                if (_authService.LoginResponse?.LstPswdStatus?.Length > 0)
                {
                    // Each entry overwrites EnforceComplexPassword, so the last entry decides it;
                    // an empty or missing list leaves the previous value.
                    foreach (var item in _authService.LoginResponse?.LstPswdStatus)
                    {
                        if (item == LastPasswordStatus.EnforceComplexPassword)
                        {
                            EnforceComplexPassword = true;
                        }
                        else
                        {
                            EnforceComplexPassword = false;
                        }
                    }
                }
            }
            else
            {
                // With no message from the auth service, a generic message is filed under both
                // UserName and Password.
                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = _localeService.GetLocaleString("incorrect_username_or_password");
                    AddError(nameof(UserName), msg);
                    AddError(nameof(Password), msg);
                }
                else
                {
                    // The service message becomes a locale key by lowercasing it and replacing
                    // spaces, e.g. Server Not Reachable becomes server_not_reachable. If the
                    // lookup comes back blank, the raw message is filed under ServerName instead.
                    var message = _localeService.GetLocaleString(msg.ToLowerInvariant().Replace(' ', '_'));
                    AddError(nameof(ServerName), !string.IsNullOrWhiteSpace(message) ? message : msg);
                }
            }
        }

        #region Error Handling

        /// <summary>
        /// Duplicate messages for a property are ignored and raise no ErrorsChanged, so the
        /// mismatch message from CanExecuteLogin is added once however often it runs.
        /// </summary>
        private void AddError(string propertyName, string error)
        {
            if (!_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName[propertyName] = new List<string>();
            }
            if (!_errorsByPropertyName[propertyName].Contains(error))
            {
                _errorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Removes the property's whole list and notifies only if one existed, so clearing a
        /// property with no errors raises nothing.
        /// </summary>
        private void ClearErrors(string propertyName)
        {
            if (_errorsByPropertyName.Remove(propertyName))
            {
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Flattens every property's messages, drops exact duplicates and joins the rest with
        /// newlines; e.g. the mismatch message filed under both NewPassword and ConfirmPassword
        /// appears once.
        /// </summary>
        private void UpdateAllErrors()
        {
            AllErrors = string.Empty;
            var errors = new List<string>();
            foreach (var error in _errorsByPropertyName.Values)
            {
                errors.AddRange(error);
            }
            AllErrors = string.Join(Environment.NewLine, errors.Distinct());
        }
        #endregion
        public string AllErrors
        {
            get => _allErrors;
            set => SetProperty(ref _allErrors, value);
        }
    }

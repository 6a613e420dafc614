/*
 * Shows user-related security alerts from the dashboard's Security health notifications as a
 * filtered, paged list, and lets the operator clear a row, open the user or access-list
 * configuration, or force a session to log out. Load subscribes to the Security health stream.
 * Each payload cancels the previous payload's pending UI update, resets the per-user tracking
 * lists, and turns each notification into rows according to its event type. The rows are
 * de-duplicated and sorted on a pool thread, then handed to the paged view on the dispatcher,
 * where Status is recomputed. Force logout is a chain of commands: SignoutDialogCommand, then
 * SignoutCommand, then DialogYesCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Helper;
using Dravavik.Dashboard.Models;
using static Dravavik.Dashboard.ViewModels.CyberSecurity.Health.GroupsCardVm;

namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health;
internal class UserDetailsVm : BaseVm
{
    /// <summary>
    /// Rows per page handed to the paged collection visitor.
    /// </summary>
    private const int PageRowCount = 10;
    /// <summary>
    /// Set from the user-settings stream. When false, GetDefaultUserPasswordAlertList returns no
    /// rows; the two flags below gate login-fail and access-violation rows in the same way.
    /// </summary>
    private bool _isEnabledDefaultPasswordAlert;
    private bool _isEnabledLoginFailedAlert;
    private bool _isEnabledAccessViolationAlert;
    private NotificationPayload _notificationPayload;
    private ICollectionView _securityUsersNotificationCollectionView;

    public ICollectionView SecurityUsersNotificationCollectionView
    {
        get => _securityUsersNotificationCollectionView;
        set => SetProperty(ref _securityUsersNotificationCollectionView, value);
    }

    /// <summary>
    /// Per-category tracking lists used to skip users already turned into rows. CleanUp empties all
    /// of them, and it runs before every payload and on every settings change.
    /// </summary>
    private readonly List<string> _defaultPasswordUsers = new();
    private readonly List<string> _duplicateUsers = new();
    private readonly List<string> _loginFailedUsers = new();
    private readonly List<string> _accessViolationUsers = new();
    /// <summary>
    /// Ids of rows the operator cleared; each row builder skips a parsed id found here.
    /// </summary>
    private readonly List<string> _removedIdList = new();

    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// The list most recently handed to the visitor on the dispatcher. ExecuteClearMessageCommand
    /// and UpdateStatus work on it.
    /// </summary>
    private List<SecurityUsersNotificationVm> _list = new();
    private DelegateCommand _clearCommand;
    private readonly List<SecurityUsersNotificationVm> _securityStatsCollection = new();
    private readonly IDashboardService _dashboardService;
    private readonly INavigationService _navigationService;
    private readonly IDashboardNotificationService _dashboardNotificationService;
    private LoggedInUser _selectedLoggedInuser;
    private readonly AlertVm _alertVm;
    private readonly DialogVm _confirmationDialogVm;
    /// <summary>
    /// Both navigation flags are refreshed by ValidateAuthZ on each authorization change and
    /// checked when a navigate command runs.
    /// </summary>
    private bool _allowNavigateToUser;
    private bool _allowNavigateAccessList;

    private readonly PagedCollectionViewVisitor<SecurityUsersNotificationVm> _pagedCollectionViewVisitor;
    private int _currentPage;
    private int _totalPages;
    private DelegateCommand<int?> _gotoPageCommand;
    /// <summary>
    /// The Security health subscription created in Load. It is kept apart from _subscriptions so
    /// that UnLoad can drop it while the settings and authorization subscriptions stay alive until
    /// Dispose.
    /// </summary>
    private IDisposable _subscription;
    /// <summary>
    /// Replaced for each payload; cancelling the old one makes a queued dispatcher update from an
    /// older payload return without touching the list.
    /// </summary>
    private CancellationTokenSource _cts;

    /// <summary>
    /// Setting FilterText to empty makes IsValid accept every row.
    /// </summary>
    public DelegateCommand ClearFilterTextCommand => _clearCommand ??= new DelegateCommand(() => FilterText = string.Empty);

    public UserDetailsVm(IDashboardNotificationService dashboardNotificationService,
                         IDashboardService dashboardService,
                         INavigationService navigationService,
                         IUserSettingsService userSettingsService)
    {
        // The logout dialog lists matching sessions. Its Cancel hides it through
        // ExecuteCancelCommand.
        _logoutDialogVm = new LogoutDialogVm();
        _logoutDialog = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 100, 0, 0),
            Width = 400,
            Height = 500,
            Content = _logoutDialogVm,
            ShowHeader = true,
            ShowActionButtons = false,
            Header = _localeService.GetLocaleString("resource"),
            CancelCommand = CancelCommand
        };
        Header = "Users";
        IconKey = "M27 8.5c0 .67-.55 1.214-1.227 1.214h-6.137a1.23 1.23 0 0 1-1.02-.54l-1.064-1.58-2.889 8.574A1.226 1.226 0 0 1 13.5 17h-.047a1.224 1.224 0 0 1-1.143-.92L9.649 5.554l-1.122 3.33c-.167.496-.635.83-1.163.83H1.227A1.22 1.22 0 0 1 0 8.5c0-.67.55-1.214 1.227-1.214H6.48L8.655.829a1.23 1.23 0 0 1 2.354.09l2.66 10.526 2.35-6.973a1.23 1.23 0 0 1 2.184-.29l2.09 3.103h5.48A1.22 1.22 0 0 1 27 8.499";
        _dashboardService = dashboardService;
        _navigationService = navigationService;
        _dashboardNotificationService = dashboardNotificationService;
        // The boolean pushed by the stream is ignored; ValidateAuthZ reads both permissions from
        // _authZService each time.
        _subscriptions.Add(GetAuthZStream().Subscribe(ValidateAuthZ));
        // This text is replaced with a formatted message in ExecuteSignoutCommand before the
        // dialog is shown.
        _alertVm = new AlertVm { Content = _localeService.GetLocaleString("cyb_confirm_force_logout"), IsCancelVisible = false };
        // Confirmation dialog for a force logout. OK runs DialogYesCommand, which performs the
        // logout.
        _confirmationDialogVm = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 100, 0, 0),
            Width = 400,
            Height = 200,
            Content = _alertVm,
            ShowHeader = true,
            Header = "Confirm",
            OkCommand = DialogYesCommand,
            CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialogVm))
        };

        // The visitor starts with an empty list and is given IsValid, the page size and
        // OnPageChanged; its collection view and paging command are exposed to the view.
        _pagedCollectionViewVisitor = new(new List<SecurityUsersNotificationVm>(), IsValid, PageRowCount, OnPageChanged);
        SecurityUsersNotificationCollectionView = _pagedCollectionViewVisitor.CollectionView;
        GotoPageCommand = _pagedCollectionViewVisitor.GotoPageCommand;

        // Only the flags and tracking lists change here; the shown rows are rebuilt with the new
        // flags when the next payload is processed.
        _subscriptions.Add(userSettingsService.UserSettingsStream.Subscribe((v) =>
        {
            _isEnabledDefaultPasswordAlert = v.LocalSettings.PasswordAlert;
            _isEnabledLoginFailedAlert = v.LocalSettings.FailedLogin;
            _isEnabledAccessViolationAlert = v.LocalSettings.AccessListViolation;
            CleanUp();
        }));
        // Applies the visitor once so the view starts in a consistent paged state.
        MarkAndApply();
    }

    /// <summary>
    /// Callback from the visitor; mirrors its page count and current page into bindable properties.
    /// </summary>
    private void OnPageChanged(int totalPage, int currentPage)
    {
        TotalPages = totalPage;
        CurrentPage = currentPage;
    }

    /// <summary>
    /// With an empty filter every row passes, including null. Otherwise a row passes when its role,
    /// user or event text contains the filter, ignoring case. For example, a filter of "adm"
    /// matches a role of "Admin,Viewer".
    /// </summary>
    private bool IsValid(SecurityUsersNotificationVm securityUsers)
    {
        if (string.IsNullOrEmpty(FilterText))
        {
            return true;
        }
        return securityUsers != null &&
            (securityUsers.AssingedRole.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
            || securityUsers.User.Contains(FilterText, StringComparison.OrdinalIgnoreCase)
            || securityUsers.Event.Contains(FilterText, StringComparison.OrdinalIgnoreCase));
    }


    public int CurrentPage { get => _currentPage; set => SetProperty(ref _currentPage, value); }
    public int TotalPages { get => _totalPages; set => SetProperty(ref _totalPages, value); }
    public DelegateCommand<int?> GotoPageCommand { get => _gotoPageCommand; set => SetProperty(ref _gotoPageCommand, value); }


    /// <summary>
    /// The null check covers calls made before the constructor assigns the visitor. The apply is
    /// queued on the UI dispatcher and not awaited.
    /// </summary>
    private void MarkAndApply()
    {
        if (_pagedCollectionViewVisitor != null)
        {
            _ = Application.Current.Dispatcher.InvokeAsync(async () => await _pagedCollectionViewVisitor.MarkAndApply());
        }
    }

    /// <summary>
    /// The argument is not used; both flags come from the authorization service's current values.
    /// </summary>
    private void ValidateAuthZ(bool v)
    {
        _allowNavigateToUser = _authZService.AllowUserManagement;
        _allowNavigateAccessList = _authZService.AllowAccessList;
    }

    public override void Load()
    {
        base.Load();
        // ObserveOn moves JSON parsing and grouping off the UI thread; only the final update is
        // marshalled back in ProcessNotification.
        _subscription = _dashboardNotificationService.SubscribeHealthStatus(GetResourceCategory(ContentType.Security))
             .ObserveOn(TaskPoolScheduler.Default)
             .Subscribe((v) =>
             {
                 _cts?.Cancel();
                 _cts = new CancellationTokenSource();
                 _notificationPayload = v;
                 // CleanUp must run before processing so that users recorded from the previous
                 // payload do not suppress rows in this one.
                 CleanUp();
                 ProcessNotification(_notificationPayload);
             });
        MarkAndApply();
    }

    /// <summary>
    /// Any exception, such as bad JSON, missing extra data or a missing dispatcher, is swallowed.
    /// In that case the previously shown rows stay as they were.
    /// </summary>
    private void ProcessNotification(NotificationPayload v)
    {
        try
        {
            List<NotificationModel> notifications = v.NotificationModelList();
            List<SecurityUsersNotificationVm> securityUsers = new();
            notifications.ForEach(val =>
            {
                switch (val.SystemEvent.EventType)
                {
                    case Common.Models.Enums.EventType.DefaultUserPasswordAlert:
                        securityUsers.AddRange(GetDefaultUserPasswordAlertList(val));
                        break;
                    case Common.Models.Enums.EventType.DuplicateLoginAlert:
                        securityUsers.AddRange(GetDuplicateLoginAlertList(val));
                        break;
                    case Common.Models.Enums.EventType.LoginFailAlert:
                        securityUsers.AddRange(GetLoginFailAlertList(val));
                        break;
                    case Common.Models.Enums.EventType.AccessViolationAlert:
                        securityUsers.AddRange(GetAccessViolationAlertList(val));
                        break;
                    default:
                        break;
                }

            });

            // An empty result still reaches the dispatcher call, so the shown list and Status are
            // cleared.
            // Captured locally because the field is replaced by the next payload; the dispatcher
            // callback must test the token that belonged to this payload.
            CancellationTokenSource cts = _cts;
            // Rows with the same event text, user and start time collapse to the last one seen.
            // Duplicate-login rows have an empty start time, so two of them for the same user
            // become one. Sorting on Type puts "Error" rows ahead of "Warning" rows.
            securityUsers = securityUsers
                                .GroupBy(m => $"{m.Event} {m.User} {m.EventStartTime}")
                                .Select(k => k.Last())
                                .OrderBy(n => n.Type.ToString())
                                .ToList();

            _ = Application.Current?.Dispatcher?.InvokeAsync(async () =>
            {
                if (cts.IsCancellationRequested)
                {
                    return;
                }

                // Assigned only on the dispatcher, so the clear command and the update never touch
                // _list from different threads.
                _list = securityUsers;

                _pagedCollectionViewVisitor.UpdateCollection(securityUsers);
                SecurityUsersNotificationCollectionView = _pagedCollectionViewVisitor.CollectionView;
                await _pagedCollectionViewVisitor.MarkAndApply();
                UpdateStatus(securityUsers);
            });
        }
        catch (Exception) { }
    }

    private void UpdateStatus(List<SecurityUsersNotificationVm> list)
    {
        // The most severe row wins: any "Error" row gives "Error"; otherwise any "Warning" row
        // gives "Warning"; an empty list gives an empty string.
        Status = list.Any(v => v.Type == "Error") ? "Error" :
             list.Any(v => v.Type == "Warning") ? "Warning" : string.Empty;
    }

    private List<SecurityUsersNotificationVm> GetDefaultUserPasswordAlertList(NotificationModel val)
    {
        if (!_isEnabledDefaultPasswordAlert)
        {
            return new List<SecurityUsersNotificationVm>();
        }

        // The alert payload is read from the first extra-data entry as JSON; an event without
        // extra data throws, and the catch in ProcessNotification drops the whole payload.
        return JsonConvert.DeserializeObject<PasswordAlertInfo>(val.SystemEvent.ExtraData[0].Value).Data
                                   .Select(v =>
                                   {
                                       // A failed parse leaves id as the default Guid and the row
                                       // is still built. The parsed id, in its canonical text
                                       // form, is what the tracking and cleared lists are compared
                                       // against.
                                       var _ = Guid.TryParse(v.Id, out var id);

                                       if (_defaultPasswordUsers.All(d => d != id.ToString()) && _removedIdList.All(r => r != id.ToString()))
                                       {
                                           _defaultPasswordUsers.Add(v.Id);
                                           return new SecurityUsersNotificationVm
                                           {
                                               NavigateToDeviceCommand = NavigateToUserCommand,
                                               ClearMessageCommand = ClearMessageCommand,
                                               Id = id,
                                               Event = _localeService.GetLocaleString("default_password_text"),
                                               Action = "",
                                               User = v.UserName,
                                               AssingedRole = v.AssignedRole.Count == 0 ? "N.A." : string.Join(",", v.AssignedRole),
                                               EventStartTime = val.SystemEvent.Time.ToLocalTime().ToString($"{SystemDateFormat} {SystemTimeFormat}"),
                                               Remark = _localeService.GetLocaleString("dashboardDefaultPasswordWarning"),
                                               ResourceName = val.SystemEvent.EventSourceName.ToString(),
                                               Type = val.WarningType.ToString()
                                           };
                                       }
                                       return null;
                                   })
                                   .Where(v => v != null)
                                   .ToList();
    }

    /// <summary>
    /// Unlike the other builders, this one has no settings flag, so duplicate-login rows always
    /// appear. Its rows carry no ClearMessageCommand, so ExecuteClearMessageCommand never removes
    /// them from _list.
    /// </summary>
    private List<SecurityUsersNotificationVm> GetDuplicateLoginAlertList(NotificationModel val)
    {
        return JsonConvert.DeserializeObject<DuplicateUserData>(val.SystemEvent.ExtraData[0].Value).Data.DuplicateUsers
                                   .Select(v =>
                                   {
                                       // Only the first audit entry of each duplicate user is
                                       // used; a user with no entries yields no row.
                                       var userDetails = v.UsersAuditDetails.FirstOrDefault();

                                       if (userDetails != null)
                                       {
                                           var _ = Guid.TryParse(userDetails.UserID, out var id);

                                           // Tracking here compares the raw UserID string, while
                                           // the cleared-list check uses the parsed Guid text.
                                           if (_duplicateUsers.All(d => d != userDetails.UserID) && _removedIdList.All(r => r != id.ToString()))
                                           {
                                               _duplicateUsers.Add(userDetails.UserID);

                                               return new SecurityUsersNotificationVm
                                               {
                                                   NavigateToDeviceCommand = SignoutDialogCommand,
                                                   Id = id,
                                                   Event = _localeService.GetLocaleString("duplicateUserText"),
                                                   Action = "",
                                                   User = userDetails.UserName,
                                                   AssingedRole = v.AssignedRole,
                                                   EventStartTime = "",
                                                   Remark = _localeService.GetLocaleString("user_logged_in") + " " + v.Remarks,
                                                   ResourceName = val.SystemEvent.EventSourceName.ToString(),
                                                   Type = val.WarningType.ToString()
                                               };
                                           }
                                       }
                                       return null;
                                   })
                                   .Where(v => v != null)
                                   .ToList();
    }

    private List<SecurityUsersNotificationVm> GetLoginFailAlertList(NotificationModel val)
    {
        // A null result from deserialization yields an empty list. Missing extra data throws
        // before this point.
        var loginFailedAlert = JsonConvert.DeserializeObject<LoginFailAlertModel>(val.SystemEvent.ExtraData[0].Value);

        var securityUsers = new List<SecurityUsersNotificationVm>();

        if (loginFailedAlert != null)
        {
            var userDetails = loginFailedAlert.Data;

            // Removing the name first means a repeated user name never blocks the row; only the
            // settings flag and the cleared-id list can suppress it.
            if (_loginFailedUsers.Any(v => v == userDetails.UserName))
            {
                _loginFailedUsers.Remove(userDetails.UserName);
            }

            var _ = Guid.TryParse(userDetails.Id, out var id);

            if (_isEnabledLoginFailedAlert && _loginFailedUsers.All(v => v != userDetails.UserName) && _removedIdList.All(v => v != id.ToString()))
            {
                _loginFailedUsers.Add(userDetails.UserName);
                securityUsers.Add(new SecurityUsersNotificationVm
                {
                    NavigateToDeviceCommand = SignoutDialogCommand,
                    ClearMessageCommand = ClearMessageCommand,
                    Id = id,
                    Event = _localeService.GetLocaleString("login_fail_alert"),
                    Action = "",
                    User = userDetails.UserName,
                    AssingedRole = "N.A.",
                    EventStartTime = userDetails.LoginFailDetails.FirstOrDefault()?.ActionDateTime.ToLocalTime().ToString($"{SystemDateFormat} {SystemTimeFormat}"),
                    Remark = $"{_localeService.GetLocaleString("failed_logged_in")} {userDetails.ClientHostName}, {userDetails.LoginFailDetails.Count} {_localeService.GetLocaleString("attempts")}",
                    ResourceName = val.SystemEvent.EventSourceName.ToString(),
                    Type = val.WarningType.ToString()
                });
            }
        }
        return securityUsers;
    }

    /// <summary>
    /// Follows the same pattern as GetLoginFailAlertList: a recorded name is dropped first, then
    /// the settings flag and the cleared-id list decide whether a row is added.
    /// </summary>
    private List<SecurityUsersNotificationVm> GetAccessViolationAlertList(NotificationModel val)
    {
        var accessViolationAlertModel = JsonConvert.DeserializeObject<AccessViolationModel>(val.SystemEvent.ExtraData[0].Value);

        var securityUsers = new List<SecurityUsersNotificationVm>();

        if (accessViolationAlertModel != null)
        {
            var userDetails = accessViolationAlertModel.Data;
            if (_accessViolationUsers.Any(v => v == userDetails.UserName))
            {
                _accessViolationUsers.Remove(userDetails.UserName);
            }

            var _ = Guid.TryParse(userDetails.Id, out var id);

            if (_isEnabledAccessViolationAlert && _accessViolationUsers.All(v => v != userDetails.UserName) && _removedIdList.All(v => v != id.ToString()))
            {
                _accessViolationUsers.Add(userDetails.UserName);
                securityUsers.Add(new SecurityUsersNotificationVm
                {
                    NavigateToDeviceCommand = NavigateToAccessListCommand,
                    ClearMessageCommand = ClearMessageCommand,
                    Id = id,
                    Event = _localeService.GetLocaleString("access_violation_alert"),
                    Action = "",
                    User = userDetails.UserName,
                    AssingedRole = string.Join(',', userDetails.AssignedRole),
                    EventStartTime = userDetails.AccessViolationDetails.FirstOrDefault()?.ActionDateTime.ToLocalTime().ToString($"{SystemDateFormat} {SystemTimeFormat}"),
                    Remark = $"{_localeService.GetLocaleString("access_violation_msg")} {userDetails.ClientIPAddress} - {userDetails.ClientHostName}, {userDetails.AccessViolationCount}  {_localeService.GetLocaleString("attempts")}",
                    ResourceName = val.SystemEvent.EventSourceName.ToString(),
                    Type = val.WarningType.ToString()
                });
            }
        }
        return securityUsers;
    }

    /// <summary>
    /// Re-applies the visitor so IsValid is evaluated against the new filter text.
    /// </summary>
    protected override void OnFilterTextChange()
    {
        MarkAndApply();
    }

    #region Public

    private string _status;
    private ICommand _cancelCommand;
    private readonly LogoutDialogVm _logoutDialogVm;
    private readonly DialogVm _logoutDialog;

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public ICommand CancelCommand
    {
        get
        {
            _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);
            return _cancelCommand;
        }
    }

    private void ExecuteCancelCommand()
    {
        HideDialog(_logoutDialog);
    }

    /// <summary>
    /// Maps a content type to its health resource category; any unlisted type falls back to Camera.
    /// This view only asks for Security.
    /// </summary>
    public static ResourceCategory GetResourceCategory(ContentType contentType)
    {
        return contentType switch
        {
            ContentType.AppServer => ResourceCategory.AppServer,
            ContentType.Nvr => ResourceCategory.NVR,
            ContentType.Device => ResourceCategory.Camera,
            ContentType.Gateway => ResourceCategory.Gateway,
            ContentType.Security => ResourceCategory.Security,
            _ => ResourceCategory.Camera,
        };
    }

    public ICommand ClearMessageCommand
    {
        get
        {
            _clearMessageCommand ??= new DelegateCommand<SecurityUsersNotificationVm>(ExecuteClearMessageCommand);
            return _clearMessageCommand;
        }
    }

    /// <summary>
    /// The row is looked up by Id among rows that have a clear command, then removed from _list and
    /// re-applied. Status is recomputed from the remaining rows. Recording the id keeps rebuilt
    /// rows for it hidden until the next CleanUp. The service call runs even when no row matched.
    /// </summary>
    private void ExecuteClearMessageCommand(SecurityUsersNotificationVm vm)
    {
        var item = _list.FirstOrDefault(v => v.Id == vm.Id && v.ClearMessageCommand != null);
        if (item != null)
        {
            _list.Remove(item);
            MarkAndApply();
            UpdateStatus(_list);
            if (!_removedIdList.Any(v => v == item.Id.ToString()))
            {
                _removedIdList.Add(item.Id.ToString());
            }
        }
        _dashboardService.RemoveUserPassword(vm.Id.ToString());
    }

    public ICommand NavigateToAccessListCommand
    {
        get
        {
            _navigateToAccessListCommand ??= new DelegateCommand<SecurityUsersNotificationVm>(ExecuteNavigateToAccessListCommand);
            return _navigateToAccessListCommand;
        }
    }

    /// <summary>
    /// Does nothing unless the user may manage access lists. Otherwise it opens the configuration
    /// module on the access list for the row's id.
    /// </summary>
    private void ExecuteNavigateToAccessListCommand(SecurityUsersNotificationVm vm)
    {
        if (_allowNavigateAccessList)
        {
            NavigationParameters param = new()
            {
                { "id", vm.Id },
                { "configType", ConfigTypeEnum.AccessList }
            };
            _navigationService.Navigate(Modules.ConfigModule, param, RegionNames.MainView);
        }
    }

    public ICommand NavigateToUserCommand
    {
        get
        {
            _navigateToUserCommand ??= new DelegateCommand<SecurityUsersNotificationVm>(ExecuteNavigateToUserCommand);
            return _navigateToUserCommand;
        }
    }

    /// <summary>
    /// Same as the access-list navigation, but it requires user-management permission and opens the
    /// Users configuration.
    /// </summary>
    private void ExecuteNavigateToUserCommand(SecurityUsersNotificationVm vm)
    {
        if (_allowNavigateToUser)
        {
            NavigationParameters param = new()
            {
                { "id", vm.Id },
                { "configType", ConfigTypeEnum.Users }
            };
            _navigationService.Navigate(Modules.ConfigModule, param, RegionNames.MainView);
        }
    }

    public ICommand SignoutDialogCommand
    {
        get
        {
            _signoutDialogCommand ??= new DelegateCommand<SecurityUsersNotificationVm>(ExecuteSignoutDialogCommand);
            return _signoutDialogCommand;
        }
    }

    /// <summary>
    /// Runs as async void, so exceptions must stay inside. Any failure while fetching sessions
    /// means the dialog is simply not shown.
    /// </summary>
    private async void ExecuteSignoutDialogCommand(SecurityUsersNotificationVm vm)
    {
        try
        {
            // Sessions are matched on user name and on the role text shown in the row, both
            // case-insensitive. For access-violation rows that text is the comma-joined role list;
            // the "N.A." placeholder matches any role.
            var usersList = (await _dashboardService.GetLoggedInUser()).Where(v => v.UserName.Equals(vm.User, StringComparison.OrdinalIgnoreCase) && (vm.AssingedRole == "N.A." || v.UserRoles.Equals(vm.AssingedRole, StringComparison.OrdinalIgnoreCase))).ToList();
            // Each session row gets SignoutCommand, so choosing one in the dialog starts the
            // confirmation step.
            usersList.ForEach(v => v.SignoutCommand = SignoutCommand);
            _logoutDialogVm.LoadData(usersList);
            ShowDialog(_logoutDialog);
        }
        catch (Exception) { }
    }

    public ICommand DialogYesCommand
    {
        get
        {
            _dialogYesCommand ??= new DelegateCommand(ExecuteDialogYesCommand);
            return _dialogYesCommand;
        }
    }

    /// <summary>
    /// Does nothing until ExecuteSignoutCommand has chosen a session. The confirmation is hidden
    /// before the logout request is awaited, and any failure of that request is ignored.
    /// </summary>
    private async void ExecuteDialogYesCommand()
    {
        try
        {
            if (_selectedLoggedInuser != null)
            {
                HideDialog(_confirmationDialogVm);
                SignoutModel data = new()
                {
                    UserSessionID = _selectedLoggedInuser.SessionID,
                    IP = _selectedLoggedInuser.ClientIP
                };
                // The session is identified by its session id and client IP from the chosen
                // LoggedInUser.
                await _dashboardService.ForceLogout(data);
            }
        }
        catch (Exception) { }
    }

    private ICommand _clearMessageCommand;
    private ICommand _navigateToAccessListCommand;
    private ICommand _navigateToUserCommand;
    private ICommand _signoutDialogCommand;
    private DelegateCommand _dialogYesCommand;
    private ICommand _signoutCommand;

    public ICommand SignoutCommand
    {
        get
        {
            _signoutCommand ??= new DelegateCommand<LoggedInUser>(ExecuteSignoutCommand);
            return _signoutCommand;
        }
    }

    private void ExecuteSignoutCommand(LoggedInUser user)
    {
        _selectedLoggedInuser = user;
        _alertVm.Content = string.Format(_localeService.GetLocaleString("cyb_confirm_force_logout"), _selectedLoggedInuser?.ClientName + " - " + _selectedLoggedInuser?.ClientIP);
        ShowDialog(_confirmationDialogVm);
    }
    #endregion
    #region Unload
    /// <summary>
    /// Clears tracking state and drops the Security health subscription; the settings and
    /// authorization subscriptions stay active until Dispose.
    /// </summary>
    public override void UnLoad()
    {
        base.UnLoad();
        CleanUp();
        _subscription?.Dispose();
    }

    /// <summary>
    /// Also clears _removedIdList, so rows the operator cleared can be built again from the next
    /// payload.
    /// </summary>
    public override void CleanUp()
    {
        base.CleanUp();
        _defaultPasswordUsers.Clear();
        _duplicateUsers.Clear();
        _removedIdList.Clear();
        _loginFailedUsers.Clear();
        _accessViolationUsers.Clear();
        _securityStatsCollection.Clear();
    }

    /// <summary>
    /// Disposes both the long-lived subscriptions and the Security health subscription.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _subscriptions?.Dispose();
        _subscription?.Dispose();
    }
    #endregion
}

/*
 * Edits the system's users through IUserManagementService and decides at each load whether the
 * page works in directory-group mode or on local accounts. Load picks the mode, fills the sorted
 * user rows and selects one through ShowUser. ShowUser and RegisterUser drop the unsaved edits of
 * the previous user and take the shown user's values as the new dirty baseline. Save sends either
 * an add, with an encoded password, or an update, and then reloads the list. Reset and DeleteUser
 * restore or reload in the same way. SelectedUser and Password are the state that Validate, Save
 * and the commands all read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.UserManagement.UserManager.Group;
using Dravavik.Configuration.ViewModels.UserManagement.UserManager.User;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager;

/// <summary>
/// The users of the system, through IUserManagementService: with local authentication the user
/// accounts (added with a password, edited, deleted, password reset); while Active Directory
/// authentication is active the directory groups, through UserGroupManagerVm and its dialogs.
/// </summary>
internal class UserManagementConfigVm : ConfigSectionBaseVm
{
    /// <summary>
    /// An active authentication mode with any other id switches the page to directory groups.
    /// </summary>
    private const string LocalAuthId = "00000000-0000-0000-0000-000000000001";

    private readonly IUserManagementService _userManagementService;
    private bool _isActiveDirectory;
    private ObservableCollection<SelectableVm<UserInfoVm>> _users = [];
    private UserInfoVm _selectedUser;
    private string _password;
    private string _status;
    private DelegateCommand _addUserCommand;
    private DelegateCommand _resetPasswordCommand;
    private DelegateCommand<SelectableVm<UserInfoVm>> _deleteUserCommand;
    private DelegateCommand<SelectableVm<UserInfoVm>> _selectedUserCommand;

    public UserManagementConfigVm(IUserManagementService userManagementService, UserGroupManagerVm userGroupManagerVm)
    {
        _userManagementService = userManagementService;
        UserGroupManagerVm = userGroupManagerVm;

        DisplayName = "Users";
        IconKey = ConfigIconKeys.Users;
        SectionCategory = SectionCategory.UserManagement;
        Order = 3;
        TrackErrors = true;
    }

    public UserGroupManagerVm UserGroupManagerVm { get; }

    public bool IsActiveDirectory
    {
        get => _isActiveDirectory;
        set => SetProperty(ref _isActiveDirectory, value);
    }

    public ObservableCollection<SelectableVm<UserInfoVm>> Users
    {
        get => _users;
        set => SetProperty(ref _users, value);
    }

    /// <summary>
    /// The user shown for editing; one not saved yet has no UserAccount.
    /// </summary>
    public UserInfoVm SelectedUser
    {
        get => _selectedUser;
        set => SetProperty(ref _selectedUser, value);
    }

    /// <summary>
    /// A row counts as new while its user has no saved account behind it.
    /// </summary>
    private bool IsNewUser => SelectedUser is { UserAccount: null };

    /// <summary>
    /// The password of a user being added (an existing user's password is reset, not edited).
    /// </summary>
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value, Validate);
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public DelegateCommand AddUserCommand => _addUserCommand ??= new DelegateCommand(() =>
    {
        // The new row is added unsorted at the end and shown at once. Showing it drops the
        // previous user's unsaved edits and marks the page dirty until it is saved or reset.
        var row = new SelectableVm<UserInfoVm>(new UserInfoVm { DeleteUserCommand = DeleteUserCommand, SelectedUserCommand = SelectedUserCommand });
        Users.Add(row);
        ShowUser(row);
    });

    public DelegateCommand ResetPasswordCommand => _resetPasswordCommand ??= new DelegateCommand(async () =>
    {
        // Only a saved account can be reset; ObservesProperty re-evaluates that check whenever
        // SelectedUser changes. The boolean result chooses the status text.
        Status = await _userManagementService.ResetPassword(SelectedUser.Id) ? UiStrings.PasswordReset : UiStrings.PasswordNotReset;
    }, () => SelectedUser is { UserAccount: not null }).ObservesProperty(() => SelectedUser);

    public DelegateCommand<SelectableVm<UserInfoVm>> DeleteUserCommand => _deleteUserCommand ??=
        new DelegateCommand<SelectableVm<UserInfoVm>>(DeleteUser);

    public DelegateCommand<SelectableVm<UserInfoVm>> SelectedUserCommand => _selectedUserCommand ??=
        new DelegateCommand<SelectableVm<UserInfoVm>>(ShowUser);

    /// <summary>
    /// A user that is not saved yet stays dirty whatever is edited in it.
    /// </summary>
    protected override bool ValidateLocaleDirtySource() => IsNewUser;

    /// <summary>
    /// Takes the Dashboard's "open user" (Users, with the user's id), which then shows that user.
    /// </summary>
    public override bool CanHandle(object context) => context is ConfigTypeEnum.Users;

    public override async Task Handle(object metaInfo)
    {
        // The list reloads only while this section is shown. A Guid opens that user; otherwise the
        // current selection is kept, or the first user is used when nothing is selected. The
        // navigation audit entry is written either way.
        if (IsSelected) await Load(metaInfo is Guid id ? id.ToString() : SelectedUser?.Id);

        await _auditLogger.Log(nameof(UiComponent.ConfigUsers), nameof(AuditType.Navigation),
            nameof(AuditOpType.Click), $"{UiStrings.ClickedTo}: {DisplayName}");
    }

    public override void Reset(bool suppressSpinner)
    {
        // In directory mode the group manager resets itself. A new user's row is removed and the
        // first remaining user is shown. An existing user is reloaded from its account and
        // re-registered as the baseline.
        if (IsActiveDirectory)
        {
            UserGroupManagerVm.Reset(suppressSpinner);
        }
        else if (IsNewUser)
        {
            Users.Remove(Users.FirstOrDefault(v => v.Item == SelectedUser));
            ShowUser(Users.FirstOrDefault());
        }
        else if (SelectedUser != null)
        {
            SelectedUser.LoadModel(SelectedUser.UserAccount);
            RegisterUser();
        }
        ResetChangeStatus();
    }

    public override async Task Save(bool suppressSpinner)
    {
        if (IsActiveDirectory)
        {
            await UserGroupManagerVm.Save(suppressSpinner);
            // The page stays dirty while the group details are still dirty after their save.
            if (!UserGroupManagerVm.UserGroupDetailsVm.IsDirty) ResetChangeStatus();
            return;
        }

        var user = SelectedUser;
        if (user == null) return;
        // Captured once so that the branch, the password field, the audit type and the message all
        // agree.
        var isNew = IsNewUser;
        var account = new UserAccount
        {
            Id = user.Id,
            AuthorizationRoleIds = user.UserAccount?.AuthorizationRoleIds ?? [],
            Email = user.UserAccount?.Email,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Description = user.Remarks,
            UserName = user.UserName,
            // Credentials leave a null password out: an update keeps the user's password.
            Credentials = new Credentials { Username = user.UserName, Password = isNew ? _userManagementService.Base64Encode(user.UserName, Password) : null }
        };

        ShowGlobalSpinner = !suppressSpinner;
        bool saved;
        var id = user.Id;
        if (isNew)
        {
            var response = await _userManagementService.AddNewUser(account);
            // A new user counts as saved only with no error and a result. Its id comes from the
            // result, so the reload below selects the new account, and an error code is shown as
            // localized status text.
            saved = response?.Error == null && response?.Result != null;
            id = response?.Result?.Id;
            if (response?.Error != null) Status = _localeService.GetLocaleString(response.Error.Code.ToString());
        }
        else
        {
            saved = await _userManagementService.UpdateUser(account, user.Id);
        }
        ShowGlobalSpinner = false;
        // A failed save leaves the edits, the status text and the dirty state as they are.
        if (!saved) return;

        await _auditLogger.Log(nameof(UiComponent.ConfigUsers), nameof(AuditType.Modification),
            (isNew ? AuditOpType.Add : AuditOpType.Update).ToString(),
            $"{(isNew ? UiStrings.UserAdded : UiStrings.UserChanged)}: {account.UserName}");
        Status = string.Empty;
        // The saved id is written back before LoadModel so the row holds the account's id.
        account.Id = id;
        user.LoadModel(account);
        RegisterUser();
        // Reloads only while this section stays shown and no tab switch is under way.
        if (IsSelected && !IsSwitchingTab) await Load(id);
    }

    private async Task Load(string userId)
    {
        try
        {
            ShowGlobalSpinner = true;
            var modes = await _userManagementService.GetAuthenticationService();
            // A null mode list gives false, so the page falls back to local accounts.
            IsActiveDirectory = modes?.Any(v => v.Active && v.Id != LocalAuthId) == true;
            // The old baseline is cleared before either branch, so the page is dirty only against
            // freshly loaded data.
            ClearRegistries();
            ResetChangeStatus();
            if (IsActiveDirectory)
            {
                ShowGlobalSpinner = false;
                UserGroupManagerVm.LoadUserGroupManager();
                RegisterObject(UserGroupManagerVm);
                return;
            }

            // A null account list shows an empty page.
            var accounts = await _userManagementService.LoadUserAccounts() ?? [];
            ShowGlobalSpinner = false;
            // Each row receives this page's delete and select commands, and the rows are sorted by
            // user name.
            Users = new ObservableCollection<SelectableVm<UserInfoVm>>(accounts.Select(v =>
            {
                var user = new UserInfoVm { DeleteUserCommand = DeleteUserCommand, SelectedUserCommand = SelectedUserCommand };
                user.LoadModel(v);
                return new SelectableVm<UserInfoVm>(user);
            }).OrderBy(v => v.Item.UserName));
            // Cleared first so that ShowUser treats nothing as the previous user and leaves the
            // new list untouched.
            SelectedUser = null;
            // Ids match ignoring case. With no match or no id the first user is shown, and with no
            // users nothing is shown.
            ShowUser(Users.FirstOrDefault(v => string.Equals(v.Item.Id, userId, StringComparison.OrdinalIgnoreCase)) ?? Users.FirstOrDefault());
        }
        catch (Exception)
        {
            ShowGlobalSpinner = false;
        }
    }

    /// <summary>
    /// Shows a user for editing; unsaved edits of the user shown before are dropped.
    /// </summary>
    private void ShowUser(SelectableVm<UserInfoVm> row)
    {
        var previous = SelectedUser;
        // This runs only when another user is chosen. An unsaved new row is dropped, and a dirty
        // saved user is reverted to its account.
        if (previous != null && previous != row?.Item)
        {
            if (previous.UserAccount == null) Users.Remove(Users.FirstOrDefault(v => v.Item == previous));
            else if (previous.IsDirty) previous.LoadModel(previous.UserAccount);
        }

        // Exactly the chosen row is marked selected; a null row clears every mark.
        Users.ToList().ForEach(v => v.IsSelected = v == row);
        SelectedUser = row?.Item;
        RegisterUser();
    }

    /// <summary>
    /// The user's values as shown become the baseline the page is dirty against.
    /// </summary>
    private void RegisterUser()
    {
        ClearRegistries();
        // A password typed for one user never carries over to the next one shown.
        Password = string.Empty;
        var user = SelectedUser;
        if (user != null)
        {
            user.ResetChangeStatus();
            var name = user.UserName;
            // Each check compares a live field with the value captured now, so only later edits
            // make the user dirty.
            user.RegisterProp(nameof(UserInfoVm.UserName), () => user.UserName != name);
            var firstName = user.FirstName;
            user.RegisterProp(nameof(UserInfoVm.FirstName), () => user.FirstName != firstName);
            var lastName = user.LastName;
            user.RegisterProp(nameof(UserInfoVm.LastName), () => user.LastName != lastName);
            var remarks = user.Remarks;
            user.RegisterProp(nameof(UserInfoVm.Remarks), () => user.Remarks != remarks);
            // Removing the handler before adding it keeps a single subscription when the same user
            // is shown again.
            user.ErrorsChanged -= OnUserErrorsChanged;
            user.ErrorsChanged += OnUserErrorsChanged;
            user.ValidateErrors();
            RegisterObject(user);
        }
        ResetChangeStatus();
        // Set after the status reset so a new user stays saveable even when nothing in it was
        // edited.
        if (IsNewUser) SetDirty(true);
        Validate();
    }

    private void OnUserErrorsChanged(object sender, DataErrorsChangedEventArgs e) => Validate();

    /// <summary>
    /// A user needs a name, and a new one a password.
    /// </summary>
    private void Validate()
    {
        // For example, a new user with a name but a blank password is in error, a saved user
        // without field errors is not, and no selection is never in error.
        SetError(SelectedUser != null && (SelectedUser.HasErrors || IsNewUser && string.IsNullOrWhiteSpace(Password)));
    }

    private async void DeleteUser(SelectableVm<UserInfoVm> row)
    {
        try
        {
            // A row without an account, or no row at all, is not sent to the service; the page's
            // unsaved changes are reset instead.
            if (row?.Item.UserAccount == null)
            {
                Reset(false);
                return;
            }

            if (!await _userManagementService.DeleteUser(row.Item.Id)) return;
            await _auditLogger.Log(nameof(UiComponent.ConfigUsers), nameof(AuditType.Modification),
                nameof(AuditOpType.Delete), $"{UiStrings.UserDeleted}: {row.Item.UserName}");
            // Deleting the shown user reloads with the first user selected; otherwise the current
            // selection is kept.
            await Load(row.Item == SelectedUser ? null : SelectedUser?.Id);
        }
        catch (Exception)
        {
        }
    }
}

/*
 * Manages authorization roles: Load fetches the authentication modes, roles and permission
 * features at the same time, then the possible members, and builds the role list sorted by name.
 * Choosing a role in SelectedRole starts LoadRole, which fetches the role's permissions and passes
 * them to ShowRole; ShowRole fills the three panels and registers them for change tracking. A new
 * or copied role appears as a placeholder entry with Guid.Empty that stays dirty through
 * _isNewRole until it is saved or dropped. Save builds one request from the three panels, adds or
 * updates it, and reloads with the saved role selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Unity;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

/// <summary>
/// The authorization roles: the list of roles and, for the selected one, its name, remark and members
/// (RoleGroupVm: users, or directory groups while Active Directory authentication is active), its
/// system rights (SystemAuthVm) and its resource rights (ResourceAuthVm). A role is added empty or as
/// a copy of another (RoleDialogVm), members are picked in UserGroupDialogVm, and the role is saved
/// through IUserManagementService.
/// </summary>
internal class AuthRulesConfigVm : ConfigSectionBaseVm
{
    /// <summary>
    /// The built-in administrator role, which holds every right.
    /// </summary>
    private static readonly Guid SuperRoleId = new(AuthConstants.AdminRoleId);
    /// <summary>
    /// Load counts an active authentication mode as directory authentication only if its Id differs
    /// from this value.
    /// </summary>
    private const string LocalAuthId = "00000000-0000-0000-0000-000000000001";

    private readonly IUserManagementService _userManagementService;
    private readonly DialogVm _roleDialogVm;
    private readonly DialogVm _userGroupDialogVm;
    /// <summary>
    /// The users or directory groups a role can hold; it is replaced on every Load and is empty
    /// when the lookup returns null.
    /// </summary>
    private List<UserGroupInfo> _members = [];
    /// <summary>
    /// The role shown in the panels; for a new role its Id is Guid.Empty, and Save, Handle and
    /// Reset use its Id.
    /// </summary>
    private AuthorizationRole _role;
    private bool _isNewRole;
    /// <summary>
    /// SubscribeOnLoad runs once each time the section is loaded; Unload clears the flag so the
    /// next Handle subscribes again.
    /// </summary>
    private bool _resourcesLoaded;
    private bool _isActiveDirectory;
    private ObservableCollection<RoleInfoVm> _roles = [];
    private RoleInfoVm _selectedRole;
    private string _status;
    private DelegateCommand _addRoleCommand;
    private DelegateCommand _copyRoleCommand;
    private DelegateCommand _addMembersCommand;
    private DelegateCommand<RoleInfoVm> _deleteRoleCommand;

    public AuthRulesConfigVm(IUserManagementService userManagementService, IResourceService resourceService,
        [Dependency("ConfigResourceVmFactory")] IResourceVmFactory resourceVmFactory)
    {
        _userManagementService = userManagementService;

        DisplayName = "Authorization Rules";
        IconKey = ConfigIconKeys.AuthorizationRules;
        SectionCategory = SectionCategory.UserManagement;
        Order = 2;

        RoleGroupVm = new RoleGroupVm();
        SystemAuthVm = new SystemAuthVm(userManagementService);
        ResourceAuthVm = new ResourceAuthVm(resourceService, resourceVmFactory, _loggerFactory.GetSystemLogger(Modules.ConfigModule));

        // Apply can run only once a role is picked in the dialog.
        RoleDialogVm = new RoleDialogVm
        {
            ApplyCommand = new DelegateCommand<RoleInfo>(CopyRole, r => r != null),
            CloseCommand = new DelegateCommand(() => HideDialog(_roleDialogVm))
        };
        _roleDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 400,
            Height = 500,
            ShowHeader = true,
            Header = "Copy Role",
            Content = RoleDialogVm,
            CancelCommand = RoleDialogVm.CloseCommand,
            ShowActionButtons = false
        };

        UserGroupDialogVm = new UserGroupDialogVm
        {
            ApplyCommand = new DelegateCommand<List<SelectableVm<UserGroupInfo>>>(ApplyMembers),
            CloseCommand = new DelegateCommand(() => HideDialog(_userGroupDialogVm))
        };
        _userGroupDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 400,
            Height = 500,
            ShowHeader = true,
            Header = "Members",
            Content = UserGroupDialogVm,
            CancelCommand = UserGroupDialogVm.CloseCommand,
            ShowActionButtons = false
        };
    }

    public RoleGroupVm RoleGroupVm { get; }
    public SystemAuthVm SystemAuthVm { get; }
    public ResourceAuthVm ResourceAuthVm { get; }
    public RoleDialogVm RoleDialogVm { get; }
    public UserGroupDialogVm UserGroupDialogVm { get; }

    public ObservableCollection<RoleInfoVm> Roles
    {
        get => _roles;
        set => SetProperty(ref _roles, value);
    }

    /// <summary>
    /// Selecting a role shows it; unsaved edits of the role shown before are dropped.
    /// </summary>
    public RoleInfoVm SelectedRole
    {
        get => _selectedRole;
        // The reload runs only when the value actually changes; LoadRole catches its own
        // exceptions, so the discarded task does not fault unseen.
        set => SetProperty(ref _selectedRole, value, () => _ = LoadRole(value));
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// The template has Guid.Empty, so ShowNewRole copies no rights from it and the new role starts
    /// with none.
    /// </summary>
    public DelegateCommand AddRoleCommand => _addRoleCommand ??= new DelegateCommand(() =>
        ShowNewRole(new AuthorizationRole { Id = Guid.Empty, UserIds = [], UserGroupIds = [] }, false));

    public DelegateCommand CopyRoleCommand => _copyRoleCommand ??= new DelegateCommand(() =>
    {
        // The placeholder of an unsaved role is left out of the roles offered for copying.
        RoleDialogVm.LoadRole(Roles.Where(v => v.Id != Guid.Empty).Select(v => new RoleInfo { Id = v.Id, Name = v.Name }).ToList());
        RoleDialogVm.Reset();
        ShowDialog(_roleDialogVm);
    });

    /// <summary>
    /// The command is enabled only for a selected role other than the administrator role, and that
    /// is re-checked whenever SelectedRole changes.
    /// </summary>
    public DelegateCommand AddMembersCommand => _addMembersCommand ??= new DelegateCommand(() =>
    {
        // An unsaved role passes the empty Guid as its id.
        UserGroupDialogVm.LoadUserGroup(_members, (_role?.Id ?? Guid.Empty).ToString());
        UserGroupDialogVm.ResetSelection();
        // Members already in the role are checked in advance by matching Ids.
        UserGroupDialogVm.UserGroupCollection
            .Where(v => RoleGroupVm.UserGroupList?.Any(m => m.Id == v.Item.Id) == true).ToList()
            .ForEach(v => v.IsSelected = true);
        ShowDialog(_userGroupDialogVm);
    }, () => SelectedRole is { IsDefaultRole: false }).ObservesProperty(() => SelectedRole);

    /// <summary>
    /// The administrator role cannot be deleted.
    /// </summary>
    public DelegateCommand<RoleInfoVm> DeleteRoleCommand => _deleteRoleCommand ??=
        new DelegateCommand<RoleInfoVm>(DeleteRole, r => r is { IsDefaultRole: false });

    /// <summary>
    /// A role that is not saved yet stays dirty whatever is edited in it.
    /// </summary>
    protected override bool ValidateLocaleDirtySource() => _isNewRole;

    public override async Task Handle(object metaInfo)
    {
        if (IsSelected)
        {
            if (!_resourcesLoaded)
            {
                _resourcesLoaded = true;
                ResourceAuthVm.SubscribeOnLoad();
            }
            // The role shown before is selected again after the reload, if it still exists.
            await Load(_role?.Id);
        }

        await _auditLogger.Log(nameof(UiComponent.ConfigAuthRoles), nameof(AuditType.Navigation),
            nameof(AuditOpType.Click), $"{UiStrings.ClickedTo}: {DisplayName}");
    }

    public override void Reset(bool suppressSpinner)
    {
        // Clearing the flag and reloading removes any unsaved placeholder, since Load rebuilds the
        // list from the server.
        _isNewRole = false;
        if (IsSelected && !IsSwitchingTab) _ = Load(_role?.Id);
        else ResetChangeStatus();
    }

    public override async Task Save(bool suppressSpinner)
    {
        var group = RoleGroupVm.GetModel();
        var model = new UpdateAuthRole
        {
            Name = group.Name,
            Description = group.Description,
            UserIds = group.UserIds,
            UserGroupIds = group.UserGroupIds,
            FeaturePermission = SystemAuthVm.GetModel(),
            ResourcePermission = ResourceAuthVm.GetModel()
        };

        ShowGlobalSpinner = !suppressSpinner;
        ErrorModel error;
        var roleId = _role?.Id;
        if (_isNewRole)
        {
            var response = await _userManagementService.AddRolePermission(model);
            // For an add, a missing Result with no error is turned into code -1, so it is reported
            // as a failure.
            error = response?.Error ?? (response?.Result == null ? new ErrorModel { Code = -1 } : null);
            // The new id is taken from the reply so the reload selects the new role; if it cannot
            // be parsed, roleId stays Guid.Empty and the first role is shown.
            if (Guid.TryParse(response?.Result?.Id, out var id)) roleId = id;
        }
        else
        {
            // The server answers an error model; an empty one (code 0) is success.
            error = await _userManagementService.UpdateRolePermission(model, _role.Id);
        }
        ShowGlobalSpinner = false;

        // A failed save keeps _isNewRole, so a retry adds the role again instead of updating it.
        if (error is { Code: not 0 })
        {
            Status = _localeService.GetLocaleString(error.Code.ToString());
            return;
        }

        // The audit log reads _isNewRole before it is cleared just below, so adds and updates are
        // logged apart.
        await _auditLogger.Log(nameof(UiComponent.ConfigAuthRoles), nameof(AuditType.Modification),
            (_isNewRole ? AuditOpType.Add : AuditOpType.Update).ToString(),
            $"{(_isNewRole ? UiStrings.RoleAdded : UiStrings.RoleChanged)}: {model.Name}");
        _isNewRole = false;
        Status = string.Empty;
        if (IsSelected && !IsSwitchingTab) await Load(roleId);
        else ResetChangeStatus();
    }

    public override void Unload()
    {
        ResourceAuthVm.CleanUp();
        _resourcesLoaded = false;
        base.Unload();
    }

    /// <summary>
    /// Loads the roles, the system rights and the users or directory groups roles can hold, then
    /// shows the role with the given id (else the first).
    /// </summary>
    private async Task Load(Guid? roleId)
    {
        try
        {
            ShowGlobalSpinner = true;
            // The three requests run at the same time; after WhenAll, awaiting each one just
            // returns its finished result.
            var modes = _userManagementService.GetAuthenticationService();
            var roles = _userManagementService.GetAuthorizationRoles();
            var features = _userManagementService.GetPermissionFeature();
            await Task.WhenAll(modes, roles, features);

            // For example, if only the mode with LocalAuthId is active, this is false and user
            // accounts are offered as members.
            _isActiveDirectory = (await modes)?.Any(v => v.Active && v.Id != LocalAuthId) == true;
            // User accounts show their credentials' username when present, otherwise UserName.
            _members = _isActiveDirectory
                ? (await _userManagementService.GetActiveDirUserGroups())?.Select(v => new UserGroupInfo { Id = v.Id.ToString(), Name = v.Name }).ToList()
                : (await _userManagementService.LoadUserAccounts())?.Select(v => new UserGroupInfo { Id = v.Id, Name = v.Credentials?.Username ?? v.UserName }).ToList();
            _members ??= [];

            SystemAuthVm.CleanUp();
            SystemAuthVm.LoadSystemPermissionFeature(await features);
            _isNewRole = false;
            // A null role list gives an empty list; only the role with SuperRoleId is marked as
            // the default role.
            Roles = new ObservableCollection<RoleInfoVm>(((await roles) ?? []).Select(v => new RoleInfoVm
            {
                Id = v.Id,
                Name = v.Name,
                IsDefaultRole = v.Id == SuperRoleId,
                DeleteCommand = DeleteRoleCommand
            }).OrderBy(v => v.Name));
            ShowGlobalSpinner = false;

            // The field is cleared first so that the setter below sees a change and reloads even
            // the role that was already selected.
            _selectedRole = null;
            // A null or missing roleId selects the first role; with no roles, null is selected and
            // LoadRole returns at once.
            SelectedRole = Roles.FirstOrDefault(v => v.Id == roleId) ?? Roles.FirstOrDefault();
        }
        catch (Exception)
        {
            ShowGlobalSpinner = false;
        }
    }

    private async Task LoadRole(RoleInfoVm roleInfo)
    {
        try
        {
            // The placeholder has no server copy, which is why ShowNewRole sets the field directly
            // instead of going through the setter.
            if (roleInfo == null || roleInfo.Id == Guid.Empty) return;
            _isNewRole = false;
            // Moving to a saved role drops any unsaved placeholder.
            Roles.Where(v => v.Id == Guid.Empty).ToList().ForEach(v => Roles.Remove(v));
            ShowGlobalSpinner = true;
            var role = await _userManagementService.GetUserPermission(roleInfo.Id);
            ShowGlobalSpinner = false;
            // If another role was selected while this one loaded, the late answer is discarded so
            // it does not overwrite the newer role.
            if (role == null || SelectedRole != roleInfo) return;

            ShowRole(role, roleInfo.IsDefaultRole, false);
        }
        catch (Exception)
        {
            ShowGlobalSpinner = false;
        }
    }

    /// <summary>
    /// Shows a role in the three panels; what is shown becomes the baseline the page is dirty
    /// against.
    /// </summary>
    private void ShowRole(AuthorizationRole role, bool isDefaultRole, bool isCopyFromSuperRole)
    {
        _role = role;
        // The registries are cleared and the panels reset before loading, and the panels are
        // registered only afterwards, so the loaded role is the clean baseline.
        ClearRegistries();
        ResetChangeStatus();
        RoleGroupVm.ResetChanges();
        RoleGroupVm.LoadRoleInfo(role, _members, _isActiveDirectory);
        SystemAuthVm.ResetChanges();
        SystemAuthVm.LoadRoleInfo(role);
        ResourceAuthVm.ResetChanges();
        ResourceAuthVm.LoadRoleInfo(role, isDefaultRole, isCopyFromSuperRole);
        RegisterObject(RoleGroupVm);
        RegisterObject(SystemAuthVm);
        RegisterObject(ResourceAuthVm);
        Status = string.Empty;
    }

    /// <summary>
    /// A new role is listed (without id) and selected until it is saved or dropped. Copied from
    /// another role it takes that role's rights, else none.
    /// </summary>
    private void ShowNewRole(AuthorizationRole copyOf, bool isCopyFromSuperRole)
    {
        // At most one placeholder exists; an earlier one is replaced.
        Roles.Where(v => v.Id == Guid.Empty).ToList().ForEach(v => Roles.Remove(v));
        var newRole = new RoleInfoVm { Id = Guid.Empty, Name = "New Role", DeleteCommand = DeleteRoleCommand };
        Roles.Add(newRole);
        // The field is set directly and the change is raised by hand, so the setter does not start
        // LoadRole for the placeholder.
        _selectedRole = newRole;
        RaisePropertyChanged(nameof(SelectedRole));

        // The panels are first cleared with an empty role, and the source role's rights are then
        // copied on top of that.
        ShowRole(new AuthorizationRole { Id = Guid.Empty, Name = newRole.Name, UserIds = [], UserGroupIds = [] }, false, false);
        if (copyOf.Id != Guid.Empty)
        {
            SystemAuthVm.CopyRoleInfo(copyOf);
            ResourceAuthVm.CopyRoleInfo(copyOf, false, isCopyFromSuperRole);
        }
        // The flag and the dirty state are set after ShowRole, because ShowRole resets the change
        // status.
        _isNewRole = true;
        SetDirty(true);
    }

    private async void CopyRole(RoleInfo roleInfo)
    {
        try
        {
            HideDialog(_roleDialogVm);
            var role = await _userManagementService.GetUserPermission(roleInfo.Id);
            // Copying the administrator role is passed on as such, so ResourceAuthVm can treat its
            // rights differently.
            if (role != null) ShowNewRole(role, role.Id == SuperRoleId);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The members checked in the dialog replace those of the role.
    /// </summary>
    private void ApplyMembers(List<SelectableVm<UserGroupInfo>> _)
    {
        // The dialog's argument is ignored; the checked entries are read straight from its
        // collection.
        RoleGroupVm.AddGroupsToRole(UserGroupDialogVm.UserGroupCollection.Where(v => v.IsSelected).Select(v => v.Item).ToList());
        HideDialog(_userGroupDialogVm);
    }

    private async void DeleteRole(RoleInfoVm roleInfo)
    {
        try
        {
            // Deleting the unsaved placeholder only resets, which reloads the list without it.
            if (roleInfo.Id == Guid.Empty)
            {
                Reset(false);
                return;
            }

            // If the delete fails, the list and the selection stay as they are.
            if (!await _userManagementService.DeleteRole(roleInfo.Id)) return;
            await _auditLogger.Log(nameof(UiComponent.ConfigAuthRoles), nameof(AuditType.Modification),
                nameof(AuditOpType.Delete), $"{UiStrings.RoleDeleted}: {roleInfo.Name}");
            // If the deleted role was the one shown, the first role is shown instead; otherwise
            // the current selection is kept.
            await Load(SelectedRole == roleInfo ? null : SelectedRole?.Id);
        }
        catch (Exception)
        {
        }
    }
}

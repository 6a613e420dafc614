/*
 * Edits one directory user group. LoadUserGroupDetails takes the group and the full role list,
 * copies its name and description, and builds the assigned roles as AuthRole rows that each carry
 * DeleteRoleCommand. Choosing a role through SelectedAuthorizationRole appends it unless it is
 * already present, and the delete command removes a row. Reload rebuilds everything from the group
 * given to the last LoadUserGroupDetails call, which must have run first. GetActiveDirUserGroup
 * turns the current edits into a model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.UserManagement.Authentication;
using Dravavik.Configuration.ViewModels.UserManagement.UserManager.User;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.Group;

public class GroupDetailsVm : ChangeNotifier
{
    /// <summary>
    /// The group given to LoadUserGroupDetails; Reload rebuilds from it, and GetActiveDirUserGroup
    /// takes its Id.
    /// </summary>
    private ActiveDirUserGroupVm _clonedActiveDirUserGroupVm;
    private List<AuthorizationRole> _authRoleList;
    private ObservableCollection<AuthRole> _assignedAuthRoleList;
    private AuthorizationRole _selectedAuthorizationRole;
    private string _name;
    private string _description;
    private DelegateCommand<AuthRole> _deleteRoleCommand;

    public List<AuthorizationRole> AuthRoleList
    {
        get => _authRoleList;
        set => SetProperty(ref _authRoleList, value);
    }

    public ObservableCollection<AuthRole> AssignedAuthRoleList
    {
        get => _assignedAuthRoleList;
        set => SetProperty(ref _assignedAuthRoleList, value);
    }

    public AuthorizationRole SelectedAuthorizationRole
    {
        get => _selectedAuthorizationRole;
        // AddAssignedRoles is passed as the callback, so picking a role is what adds it to the
        // assigned list.
        set => SetProperty(ref _selectedAuthorizationRole, value, AddAssignedRoles);
    }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public void LoadUserGroupDetails(ActiveDirUserGroupVm activeDirUserGroupVm,
        List<AuthorizationRole> authorizationRoles)
    {
        _clonedActiveDirUserGroupVm = activeDirUserGroupVm;
        AuthRoleList = authorizationRoles;
        Name = activeDirUserGroupVm.Name;
        Description = activeDirUserGroupVm.Description;

        // Rows follow the order of AuthRoleList, not the group's id list, and ids with no matching
        // role are dropped. Matching compares Id.ToString() with exact string equality.
        var authRoleVms = AuthRoleList
            .Where(v => activeDirUserGroupVm.AuthorizationRoleIds.Any(a => a == v.Id.ToString()))
            .ToList()
            .Select(s => new AuthRole
            {
                Name = s.Name,
                Id = s.Id,
                DeleteRoleCommand = DeleteRoleCommand
            })
            .ToList();

        AssignedAuthRoleList = new ObservableCollection<AuthRole>(authRoleVms);
        // Null passes through AddAssignedRoles without adding anything, so this only clears the
        // picker.
        SelectedAuthorizationRole = null;
        RegisterProps();
    }

    public void Reload()
    {
        // Calls RegisterCollection with true on the collection that is about to be replaced; the
        // new collection is registered at the end by RegisterProps.
        ClearRegistry();
        Name = _clonedActiveDirUserGroupVm.Name;
        Description = _clonedActiveDirUserGroupVm.Description;

        var authRoleVms = AuthRoleList
            .Where(v => _clonedActiveDirUserGroupVm.AuthorizationRoleIds.Any(a => a == v.Id.ToString()))
            .ToList()
            .Select(s => new AuthRole
            {
                Name = s.Name,
                Id = s.Id,
                DeleteRoleCommand = DeleteRoleCommand
            })
            .ToList();

        AssignedAuthRoleList = new ObservableCollection<AuthRole>(authRoleVms);
        SelectedAuthorizationRole = null;
        RegisterProps();
    }

    private void AddAssignedRoles()
    {
        // Duplicates are skipped by Id, so picking a role already in the list leaves the list
        // unchanged.
        if (SelectedAuthorizationRole != null
            && AssignedAuthRoleList.All(v => v.Id != SelectedAuthorizationRole.Id))
        {
            AssignedAuthRoleList.Add(new AuthRole
            {
                Id = SelectedAuthorizationRole.Id,
                Name = SelectedAuthorizationRole.Name,
                DeleteRoleCommand = DeleteRoleCommand
            });
            RegisterCollection(AssignedAuthRoleList);
        }
    }

    public DelegateCommand<AuthRole> DeleteRoleCommand =>
        _deleteRoleCommand ??= new DelegateCommand<AuthRole>(ExecuteDeleteRoleCommand);

    private void ExecuteDeleteRoleCommand(AuthRole auth)
    {
        AssignedAuthRoleList?.Remove(auth);
        // Setting null afterwards adds nothing, because AddAssignedRoles ignores null.
        SelectedAuthorizationRole = null;
    }

    /// <summary>
    /// The Id comes from the loaded group; the name, description and roles are the current edits.
    /// Role ids are strings in list order, or null if no assigned list was ever built.
    /// </summary>
    public ActiveDirUserGroup GetActiveDirUserGroup()
    {
        var group = new ActiveDirUserGroup
        {
            Id = _clonedActiveDirUserGroupVm.Id,
            Name = Name,
            Description = Description,
            AuthenticationServiceId = AuthConfigVm.ActiveDirectoryAuthId,
            AuthorizationRoleIds = AssignedAuthRoleList?.Select(item => item.Id.ToString()).ToList()
        };

        return group;
    }

    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();
        SetDirty(false);
    }

    public void RegisterProps()
    {
        RegisterCollection(AssignedAuthRoleList);
        SetDirty(false);
    }

    public void ClearRegistry()
    {
        RegisterCollection(AssignedAuthRoleList, true);
        SetDirty(false);
    }
}

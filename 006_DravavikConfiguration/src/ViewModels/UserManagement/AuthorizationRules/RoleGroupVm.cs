/*
 * Edits one authorization role: its name, remark and member list. The members are users or Active
 * Directory user groups, depending on the flag passed to LoadRoleInfo. LoadRoleInfo fills the
 * fields with dirty tracking suppressed, then records the loaded values as the baseline for change
 * detection. AddGroupsToRole replaces the members, and each member row shares
 * DeleteUserGroupCommand, which removes that row. GetModel writes the members back into exactly
 * one of UserGroupIds or UserIds, leaving the other empty.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

public class RoleGroupVm : ChangeNotifier
{
    #region Public Fields

    /// <summary>
    /// Set only by LoadRoleInfo. GetModel uses it to choose which id list receives the member ids,
    /// and the label in AuthTypeName follows it too.
    /// </summary>
    public bool _isActiveDirectory;

    #endregion Public Fields

    #region Private Fields

    private string authTypeName;
    private DelegateCommand<UserGroupVm> deleteUserGroup;
    private string remark;
    private string roleName;
    private ObservableCollection<UserGroupVm> userGroups;

    #endregion Private Fields

    #region Public Properties

    public string AuthTypeName
    {
        get => authTypeName;
        set
        {
            SetProperty(ref authTypeName, value, nameof(AuthTypeName));
        }
    }

    /// <summary>
    /// Gets the delete command.
    /// </summary>
    public DelegateCommand<UserGroupVm> DeleteUserGroupCommand => deleteUserGroup ??= new DelegateCommand<UserGroupVm>(ExecuteDeleteCommand);

    /// <summary>
    ///     Gets or Sets Role Remarks.
    /// </summary>
    public string Remark
    {
        get => remark;
        set
        {
            SetProperty(ref remark, value, nameof(Remark));
        }
    }

    public string RoleName
    {
        get => roleName;
        set
        {
            SetProperty(ref roleName, value, nameof(RoleName));
        }
    }

    /// <summary>
    ///     Gets or Sets list of user groups.
    /// </summary>
    public ObservableCollection<UserGroupVm> UserGroupList
    {
        get => userGroups;
        set
        {
            SetProperty(ref userGroups, value, nameof(UserGroupList));
        }
    }

    #endregion Public Properties

    #region Public Methods

    public void CleanUp()
    {
        UserGroupList?.Clear();
    }

    public void LoadRoleInfo(AuthorizationRole permission, List<UserGroupInfo> userGroup,bool isActiveDirectory)
    {
        // The property setters below would otherwise mark the role dirty while it is merely being
        // loaded.
        _suppressDirtyChanges = true;
        _isActiveDirectory = isActiveDirectory;
        // Sets the label the view shows for the member list, for example "User Groups" when
        // isActiveDirectory is true.
        AuthTypeName = _isActiveDirectory ? "User Groups": "Users";
        if (permission != null)
        {
            RoleName = permission.Name;
            Remark = permission.Description;

            List<UserGroupVm> userGroups;
            if (!isActiveDirectory)
            {
                // An id with no match in userGroup, or a null userGroup, still becomes a row, but
                // with a null Name.
                userGroups = permission.UserIds?.Select(v => new UserGroupVm
                {
                    Id = v,
                    Name = userGroup?.FirstOrDefault(f => f.Id == v)?.Name,
                    DeleteUserGroupCommand = DeleteUserGroupCommand
                })
                .ToList() ?? null;
                // A role with no UserIds yields null here, and it becomes an empty member list.
                if(userGroups == null)
                {
                    userGroups = new List<UserGroupVm>();
                }

            }
            else
            {
                userGroups = permission.UserGroupIds?.Select(v => new UserGroupVm
                {
                    Id = v,
                    Name = userGroup?.FirstOrDefault(f => f.Id == v)?.Name,
                    DeleteUserGroupCommand = DeleteUserGroupCommand
                })
                .ToList() ?? null;
                if (userGroups == null)
                {
                    userGroups = new List<UserGroupVm>();
                }
            }
            

            // Replaces the whole collection, so the RegisterChanges call that follows tracks this
            // new instance.
            UserGroupList = new ObservableCollection<UserGroupVm>(userGroups);
            // Called while suppression is still on, so the values just loaded become the reference
            // that later edits are compared against.
            RegisterChanges();
        }

        _suppressDirtyChanges = false;
    }

    public void RegisterChanges()
    {
        var name = RoleName;
        var note = Remark;

        // The current values are captured into locals, so a property counts as changed only when
        // it differs from its value at registration time.
        RegisterProp(nameof(RoleName), () => RoleName != name);
        RegisterProp(nameof(Remark), () => Remark != note);
        RegisterCollection(UserGroupList, true);
        RegisterCollection(UserGroupList, false);
    }

    internal void AddGroupsToRole(List<UserGroupInfo> selectedGroup)
    {
        // Clears the existing collection in place and only creates one if there is none, so
        // bindings and the instance passed to RegisterCollection remain the same. selectedGroup
        // must not be null.
        UserGroupList?.Clear();
        UserGroupList ??= new ObservableCollection<UserGroupVm>();
        var convertedList = selectedGroup.Select(v => new UserGroupVm()
        {
            Id = v.Id,
            Name = v.Name,
            DeleteUserGroupCommand = DeleteUserGroupCommand
        })
        .ToList();

        UserGroupList.AddRange(convertedList);
    }

    /// <summary>
    /// Converts an editable Group Role object into a model/serializable one.
    /// </summary>
    /// <returns></returns>
    internal AuthorizationRole GetModel() => new()
    {
        Description = Remark,
        Name = RoleName,
        UserGroupIds = _isActiveDirectory ? UserGroupList.Select(v => v.Id).ToList() : [],
        UserIds = !_isActiveDirectory ? UserGroupList.Select(v => v.Id).ToList() : []
    };

    internal void ResetChanges()
    {
        ClearRegistries();
        SetDirty(false);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Executes the delete command.
    /// Removes the specified userGroups from the list.
    /// </summary>
    /// <param name="u">The userGroups to delete.</param> 
    private void ExecuteDeleteCommand(UserGroupVm u)
    {
        // Removes by reference. A row not in the list leaves it unchanged.
        UserGroupList.Remove(u);
    }

    #endregion Private Methods
}

/*
 * Holds one directory user group for display and selection. LoadModel fills it from an
 * ActiveDirUserGroup model and attaches the command that selection changes fire. It extends
 * ActiveDirGroupInfo with the group Id, role ids and user ids.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.Group;

public class ActiveDirUserGroupVm : ActiveDirGroupInfo
{
    #region Properties

    public List<string> AuthorizationRoleIds { get; set; }

    public Guid Id { get; set; }

    /// <summary>
    /// Hides the base IsSelected, so this setter runs only when the object is used through this
    /// type. It runs SelectUserGroupCommand with a null argument only while ExecuteSelectionCommand
    /// is true.
    /// </summary>
    public new bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
            if (ExecuteSelectionCommand) SelectUserGroupCommand?.Execute(null);
        }
    }

    public bool NotInActiveDirectory { get; set; }


    public bool SelectionInProcess { get; set; }

    public DelegateCommand<ActiveDirUserGroupVm> SelectUserGroupCommand
    {
        get => _selectUserGroupCommand;
        set => SetProperty(ref _selectUserGroupCommand, value);
    }

    public List<Guid> UserIds { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// The role id list is assigned by reference, not copied item by item. UserIds and the two
    /// flags are left as they are.
    /// </summary>
    public void LoadModel(ActiveDirUserGroup activeDirUserGroup,
        DelegateCommand<ActiveDirUserGroupVm> selectUserGroupCommand)
    {
        Id = activeDirUserGroup.Id;
        Name = activeDirUserGroup.Name;
        Description = activeDirUserGroup.Description;
        AuthorizationRoleIds = activeDirUserGroup.AuthorizationRoleIds;
        SelectUserGroupCommand = selectUserGroupCommand;
    }

    #endregion Methods

    #region Fields

    private bool _isSelected;
    private DelegateCommand<ActiveDirUserGroupVm> _selectUserGroupCommand;

    #endregion Fields
}

using System;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

/// <summary>
/// Represents a User Role Information
/// </summary>
public class RoleInfoVm : ChangeNotifier
{
    #region Private Fields

    private bool _isDefaultRole;
    private bool _isSelected;
    private string _name;

    #endregion Private Fields

    #region Public Properties

    /// <summary>
    /// Gets or sets a command contains the action to execute when deletion of role has been triggered in UI.
    /// </summary>
    public DelegateCommand<RoleInfoVm> DeleteCommand { get; set; }

    /// <summary>
    /// Gets or sets a unique identifier of Role.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets a value that determines whether the role is the default role.
    /// </summary>
    public bool IsDefaultRole
    {
        get => _isDefaultRole;
        // Property names are passed as string literals. Renaming a property without updating its
        // string stops change notification for bindings.
        set => SetProperty(ref _isDefaultRole, value, "IsDefaultRole");
    }

    /// <summary>
    /// Gets or sets a value indicating whether is selected list box role item.
    /// </summary>
    /// <value><c>true</c> if the current item has been selected otherwise, <c>false</c>.</value>
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value, "IsSelected");
    }

    /// <summary>
    /// Gets or sets a name of role
    /// </summary>
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value, "Name");
    }

    #endregion Public Properties
}

using Prism.Commands;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

/// <summary>
/// One user or directory group assigned to a role. Id is whichever identifier the role stores, and
/// Name is null when it could not be resolved.
/// </summary>
public class UserGroupVm : ChangeNotifier
{
    #region Private Fields

    private string? name;

    #endregion Private Fields

    #region Public Properties

    /// <summary>
    ///     Gets or Sets delete command
    /// </summary>
    public DelegateCommand<UserGroupVm>? DeleteUserGroupCommand { get; set; }

    /// <summary>
    ///     Gets or Sets user group Id Information.
    /// </summary>
    public string? Id { get; set; }

    public string? Name
    {
        get => name;
        set
        {
            SetProperty(ref name, value, nameof(Name));
        }
    }

    #endregion Public Properties
}

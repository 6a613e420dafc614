/*
 * Declares an internal view-model type whose only member is an empty constructor.
 */
using Dravavik.Common.UI;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

internal class UserDialogVm
{
    public UserDialogVm()
    {
    }
}

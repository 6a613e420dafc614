/*
 * Kinds of user operation, with None as the default (zero) value.
 */
namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.User;
public enum UserOpeartionType
{
    None,
    Add,
    Update,
    Delete
}

/*
 * Lists the logout kinds, from default and forced to user-initiated or server switch.
 */
namespace Dravavik.Common.Models;

public enum SystemLogoutType
{
    Default,
    ForceLogout,
    UserInitiated,
    SwitchServer,
    NotApplicable
}

namespace Dravavik.Common.Models;

public enum SystemLogoutType
{
    Default,
    ForceLogout
}

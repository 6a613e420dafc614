namespace Dravavik.Configuration.Helper;

/// <summary>
/// Audit component names (written through nameof).
/// </summary>
public enum UiComponent
{
    ConfigAuthentication,
    ConfigNetworking,
    ConfigAuthRoles,
    ConfigUsers,
    ConfigSoftwareUpdate,
    ConfigLogCollection
}

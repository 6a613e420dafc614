namespace Dravavik.Common.Models.App.UserSettings.Enums;

/// <summary>
/// None is zero, so a default value selects no protocol.
/// </summary>
public enum StreamingProtocol
{
    None,
    UDP,
    TCP,
    HTTP,
    HTTPS,
    // Appended for the Configuration module (006), which names these.
    WebSocket
}

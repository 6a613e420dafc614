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
    // The Configuration module (006) uses these.
    WebSocket
}

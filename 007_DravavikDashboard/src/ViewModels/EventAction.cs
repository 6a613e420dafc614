namespace Dravavik.Dashboard.ViewModels;

/// <summary>
/// The user actions the dashboard writes into the audit log.
/// </summary>
public enum EventAction
{
    Click
}

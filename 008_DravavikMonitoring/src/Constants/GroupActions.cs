namespace Dravavik.Monitoring.Constants;

/// <summary>
/// Actions a tab strip runs on its active tabs together (the group action command parameter).
/// </summary>
public static class GroupActions
{
    public const string Stop = "Stop";
    public const string Sync = "Sync";
    public const string Export = "Export";
}

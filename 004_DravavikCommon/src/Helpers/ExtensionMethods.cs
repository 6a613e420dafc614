namespace Dravavik.Common.Helpers;

public static class ExtensionMethods
{
    /// <summary>
    /// The given local time moved by the difference to the server's clock (GlobalState.ServerTimeDiff).
    /// </summary>
    public static DateTime AdjustedNow(this DateTime now) => now.Add(GlobalState.ServerTimeDiff);
}

using System;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// The span a player's timeline shows at each zoom factor.
/// </summary>
public static class TimeLineHelper
{
    private static readonly TimeSpan[] Intervals =
    {
        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1), TimeSpan.FromHours(3), TimeSpan.FromHours(6), TimeSpan.FromHours(12), TimeSpan.FromHours(24)
    };

    /// <summary>
    /// Factors below 0 or above the widest zoom are clamped.
    /// </summary>
    public static TimeLineInterval GetTimeLineInterval(int zoomFactor)
    {
        var interval = Intervals[Math.Clamp(zoomFactor, 0, Intervals.Length - 1)];
        var display = interval.TotalHours >= 1 ? $"{interval.TotalHours:0} h" : $"{interval.TotalMinutes:0} min";
        return new TimeLineInterval(interval, display);
    }
}

public record TimeLineInterval(TimeSpan Interval, string DisplayZoomInterval);

using System;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Model;

/// <summary>
/// The playback state that the audio and video tiles of a sync group share. A minor update
/// carries only the one value that changed.
/// </summary>
public class AVSyncModel
{
    public int Version { get; set; }
    public DateTime CurrentTime { get; set; }
    public bool IsLive { get; set; }
    public bool IsOnLoopMode { get; set; }
    public bool? IsOnPlaybackMode { get; set; }
    public double PlayerSpeed { get; set; }
    public LoopInfo LoopInfo { get; set; }
    public DragInfo DragInfo { get; set; }
    public int TimeLineZoomFactor { get; set; }
    public bool IsCurrent { get; set; }
    public AVSyncModel MinorUpdate { get; set; }

    /// <summary>
    /// The full state of <paramref name="resourceVm"/>, without a minor update.
    /// </summary>
    public static AVSyncModel GetSyncStateModel(AVBaseResourceVm resourceVm) => new AVSyncModel
    {
        CurrentTime = resourceVm.CurrentTime,
        IsLive = resourceVm.IsLive,
        IsOnLoopMode = resourceVm.IsOnLoopMode,
        IsOnPlaybackMode = resourceVm.IsOnPlaybackMode,
        PlayerSpeed = resourceVm.PlayerSpeed,
        LoopInfo = resourceVm.LoopInfo,
        DragInfo = resourceVm.DragInfo,
        TimeLineZoomFactor = resourceVm.TimeLineZoomFactor,
        IsCurrent = resourceVm.IsCurrent
    };
}

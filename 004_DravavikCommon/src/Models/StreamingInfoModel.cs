using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.Models;

/// <summary>
/// What the player needs to open one video stream: its addresses through the recorder and
/// straight from the device, and its format.
/// </summary>
public class StreamingInfoModel
{
    public Guid Id { get; set; }
    public int ResolutionX { get; set; }
    public int ResolutionY { get; set; }
    public int RecResolutionX { get; set; }
    public int RecResolutionY { get; set; }
    public VideoEncodings VideoEncoding { get; set; }
    public float FrameRate { get; set; }
    public string NvrServerId { get; set; }
    public string NVR_URI { get; set; }
    public string DEVICE_URI { get; set; }
    public string EarliestPlaybackTime { get; set; }
}

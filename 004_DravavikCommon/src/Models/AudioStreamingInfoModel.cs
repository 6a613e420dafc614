using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.Models;

/// <summary>
/// What the player needs to open one audio stream.
/// </summary>
public class AudioStreamingInfoModel
{
    public Guid Id { get; set; }
    public AudioEncodings AudioEncoding { get; set; }
    public int BitRate { get; set; }
    public string NvrServerId { get; set; }
    public string NVR_URI { get; set; }
    public string DEVICE_URI { get; set; }
    public string EarliestPlaybackTime { get; set; }
}

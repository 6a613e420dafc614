using Dravavik.Common.Models;

namespace Dravavik.Common.Helpers;

public static class StreamlessResource
{
    /// <summary>
    /// A resource with no video or audio stream of its own and no linked video sensor, so a player
    /// has nothing to show for it (a door, relay, map, web page, procedure ...).
    /// </summary>
    public static bool IsStreamless(this ResourceModel resourceModel)
    {
        return resourceModel.VideoSensor == null && resourceModel.ResourceType is not (
            ResourceType.VideoSource or ResourceType.PlaybackVideoSource or ResourceType.Camera or ResourceType.Video
            or ResourceType.AudioSource or ResourceType.PlaybackAudioSource or ResourceType.AudioOutput
            or ResourceType.PlaybackAudioOutput or ResourceType.Audio or ResourceType.Microphone);
    }
}

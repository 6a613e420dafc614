/*
 * Configuration areas a configuration item can belong to. Unknown is 0, so an unset value reads as
 * Unknown; members are numbered by position, so Channels, Resource and Cameras follow
 * NvrRecordingHealth (26) as 27, 28 and 29.
 */
namespace Dravavik.Common.Models.Configuration;
/// <summary>
/// Enum of configuration types.
/// </summary>
public enum ConfigTypeEnum
{
    Unknown,
    CameraAndDevices,
    AlarmMonitor,
    AudioSource,
    DigitalInput,
    LPRSensorResource,
    PlaybackAudioSource,
    PlaybackVideoSource,
    Procedure,
    RelayOutput,
    ResourceGroup,
    Tour,
    Url,
    VAXDoorResource,
    VideoSource,
    View,
    Map,
    PartnerResource,
    NVR,
    VAXActionPlanResource,
    ExternalEvent,
    FacialRecognition,
    Users,
    AccessList,
    ResourceDetails,
    Network,
    NvrRecordingHealth,
    // The Configuration module (006) uses these.
    Channels,
    Resource,
    Cameras
}

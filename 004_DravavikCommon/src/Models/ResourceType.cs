namespace Dravavik.Common.Models;

/// <summary>
/// Implicit numbering from zero in this exact order; new kinds must go at the end, and this order
/// differs from ConfigTypeEnum, which has Unknown and CameraAndDevices first.
/// </summary>
public enum ResourceType
{
    AlarmMonitor,
    AudioSource,
    DigitalInput,
    Layout,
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
    FacialRecognitionResource,
    AudioOutput,
    PlaybackAudioOutput,
    Form,
    PointerLock,
    PopUp,
    SameOrigin,
    Script,
    TopNavigation
}

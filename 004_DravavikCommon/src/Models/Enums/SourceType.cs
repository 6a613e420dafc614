/*
 * Numbers the kinds of entity a reference can point to, stored as a long. Fixed kinds use hex
 * literals grouped by range, while later kinds are written as sums such as NeuralLPR + 1, so each
 * of those depends on the member it names. The final unnumbered members continue that chain by
 * position from Vax.
 */
namespace Dravavik.Common.Models.Enums
{
    /// <summary>
    /// Entity types in device's entity reference field. It is one of the available service during device's service discovery phase.
    /// </summary>
    public enum SourceType : long
    {
        /// <summary>
        /// Being 0, Unknown is what a default or unset SourceType reads as.
        /// </summary>
        Unknown = 0x00,

        // External
        External = 0x01,

        // NVR
        NVR = 0x0A,

        // RNVR Cluster
        RNVRCluster = 0x0F,
        ArchiveAgent = 0x10,

        // Server
        Device = 0x14,

        // Encoding
        AudioSource = 0x1E,
        /// <summary>
        /// With AudioSource 0x1E, the encoding kinds run 0x1E to 0x25 (30 to 37); Profile jumps to
        /// 0x28 = 40.
        /// </summary>
        VideoSource = 0x1F,
        PlaybackAudioSource = 0x20,
        PlaybackVideoSource = 0x21,
        AudioSourceConfiguration = 0x22,
        VideoSourceConfiguration = 0x23,
        AudioOutput = 0x24,
        PlaybackAudioOutput = 0x25,
        Profile = 0x28,

        // PTZ
        PTZ = 0x32,

        // I/O
        DigitalInput = 0x3C,
        RelayOutput = 0x3D,
        Storage = 0x50,

        // Rule
        Schedule = 0x64,
        Rule = 0xC8,
        Alarm = 0xC9,
        AudioEncoder = 0x12C,
        VideoEncoder = 0x12D,
        AlarmMonitoring = 0x191,

        // Resource Type
        Resource = 0x3E8,
        ResourceGroup = 0x3E9,
        LayoutGroup = 0x3F2,

        // Stream Type
        Stream = 0x4B0,

        // Security
        User = 0x514,
        UserGroup = 0x515,
        AuthorizationRole = 0x516,

        // System
        System = 0x578,
        RasAgent = 0x5AA,

        // EntityBag
        EntityBag = 0x640,

        // Layout
        Layout = 0x6A4,
        View = 0x6A5,
        Tour = 0x6A6,

        // Map
        Map = 0x708,
        MapImage = 0x712,
        Url = 0x76C,
        Mask = 0x7D0,

        // Authentication
        Authentication = 0x898,

        InternetGateway = 0x9C4,

        // VAX
        AccessControl = 0x9F6,
        EventServer = 0x9F7,

        // VAS
        VideoAnalyticsServer = 0x9FB,

        ExportMedia = 0xA28,
        Bulk = 0xA8C,
        ExternalEventListener = 0xAF0,
        Procedure = 0xB54,
        AppServerFiles = 0xBB8,
        PartnerDetails = 0xFA0,
        ArchiveTask = 0xFA1,
        ArchiveJob = 0xFA2,
        AlarmMonitor = 0x1388,
        VASPartner = 0x1389,
        /// <summary>
        /// VASPartner + 1 makes this 0x138A, that is 5002.
        /// </summary>
        AnalyticsResource = VASPartner + 1,
        /// <summary>
        /// NeuralLPR is 0x2710 = 10000; LPRSensor, VaxAccessControlPartner and Door follow at
        /// 10001, 10002 and 10003.
        /// </summary>
        NeuralLPR = 0x2710,
        LPRSensor = NeuralLPR + 1,
        VaxAccessControlPartner = LPRSensor + 1,
        Door = VaxAccessControlPartner + 1,
        /// <summary>
        /// VMDCCommand has a fixed 6000 and does not affect its neighbours, because ActionPlan is
        /// written as Door + 1 = 10004 rather than left to follow by position.
        /// </summary>
        VMDCCommand = 6000,
        ActionPlan = Door + 1,
        /// <summary>
        /// NeuralLPR + 0x258 gives 10600; each following member adds one, so LPRSensorYellow is
        /// 10602 and Vax is 10622.
        /// </summary>
        FacialRecognition = NeuralLPR + 0x258,
        AnalyticsRule = NeuralLPR + 0x259,
        LPRSensorYellow = AnalyticsRule + 1,
        LPRSensorRed = LPRSensorYellow + 1,
        LPRSensorNone = LPRSensorRed + 1,
        FacialRecognitionCritical = LPRSensorNone + 1,
        EventSource = FacialRecognitionCritical + 1,
        General = EventSource + 1,
        SystemError = General + 1,
        AppServer = SystemError + 1,
        AppServerMachine = AppServer + 1,
        CliqCloudManagementConsole = AppServerMachine + 1,
        CliqGateway = CliqCloudManagementConsole + 1,
        ITRCamera = CliqGateway + 1,
        LegacyCamera = ITRCamera + 1,
        NvrCamera = LegacyCamera + 1,
        RemoteServer = NvrCamera + 1,
        ServerLicense = RemoteServer + 1,
        ServerPerformanceCounter = ServerLicense + 1,
        ServerSettings = ServerPerformanceCounter + 1,
        SqlDatabase = ServerSettings + 1,
        V700Camera = SqlDatabase + 1,
        Vax = V700Camera + 1,
        /// <summary>
        /// Unnumbered, so RecordingArea is Vax + 1 = 10623, and Analog onward continue the count;
        /// changing any earlier chained value moves all of them.
        /// </summary>
        RecordingArea,
        // The Configuration module (006) uses these.
        Analog,
        Audio,
        Digital,
        ExternalPartner,
        MapDevice,
        RasService,
        SystemEvent,
        VaxEvent,
        Video,
        // The Configuration module (006) uses these.
        IpAddress,
        Default,
        EventListenerOutcome,
        Camera,
        Partner,
        HEALTH_MONITOR_SOURCE,
        PartnerServices,
        AlarmSeverity,
        ExternalEventListenerState,
        ExternalPartnerState,
        ScheduleType,
        SoundInput,
        SerialInput,
        SerialOutput,
        NetworkDevice,
        ValnebexNetNucleus
    }
}

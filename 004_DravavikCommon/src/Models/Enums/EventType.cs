/*
 * Declares shared value sets: media encodings and profiles, password and login outcomes, player
 * actions and states, origin and server kinds, and the EventType catalogue of event codes.
 * Wherever a value is cast to int or serialized as a number, its number is what is stored or
 * compared, so inserting an unnumbered member renumbers it and everything after it.
 * LastPasswordStatus and Status carry Newtonsoft's StringEnumConverter, so Newtonsoft.Json writes
 * and reads them by member name instead, and there a rename changes the text. EventType mixes hex
 * and decimal literals grouped in numeric bands, then ends with long runs numbered by position.
 */
using System.Text.Json.Serialization;

namespace Dravavik.Common.Models.Enums
{
    public enum AudioEncodings
    {
        AAC,
        G726,
        PCMA,
        PCMU
    }

    /// <summary>
    /// Listed alphabetically, so None is 6 and a zero-initialised EncodingProfile reads as
    /// AdvancedSimple rather than None.
    /// </summary>
    public enum EncodingProfile
    {
        AdvancedSimple,
        Baseline,
        Extended,
        High,
        Main,
        Main10,
        None,
        Simple
    }


    /// <summary>
    /// Through this attribute Newtonsoft.Json writes a member's name, for example
    /// "PswdMinimumLength" rather than 6, and parses names back, so member order does not affect
    /// that JSON but a rename does.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum LastPasswordStatus
    {
        EnforceComplexPassword,
        LowerCaseLetter,
        NoDigitInPswd,
        NoSpecialCharInPswd,
        PswdContainUserName,
        PswdMaximumLength,
        PswdMinimumLength,
        SameUserNameandPassword,
        UpperCaseLetter,
        UserPasswordStayTheSame
    }

    public enum MuteAudioStates
    {
        Unmute,
        ManualMute,
        ExportMute
    }

    public enum OriginType
    {
        Unknown,
        Device,
        NVR,
        AppServer,
        RasAgent,
        RNVRCluster,
        ArchiveAgent
    }

    public enum PlayerActions
    {
        None,
        ChangePlaybackTime,
        GoToCurrentTime,
        SeekRequested,
        SeekRequestedOnEOS,
        UpdateResolution,
    }

    /// <summary>
    /// None is 0, the value of a field never assigned; the other states are numbered by position,
    /// so Seek is 17 and inserting a state before it shifts every later number.
    /// </summary>
    public enum PlayerStates
    {
        None,
        PlayLive,
        PlayRecordingLive,
        SwitchToLive,
        Rewind,
        Forward,
        PlaySeekedRecording,
        Pause,
        FastForward,
        FastRewind,
        SlowMode,
        StepForward,
        StepRewind,
        Stop,
        ThumbnailSearchRecording,
        LoopMode,
        UnPause,
        Seek
    }

    /// <summary>
    /// Serialized by name through Newtonsoft like LastPasswordStatus; EnforceComplexPassword exists
    /// in both but is 5 here and 0 there, so converting between the two enums has to go by name.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Status
    {
        AccessListViolation,
        AccountDisabled,
        AccountExpired,
        AccountLocked,
        Authorized,
        EnforceComplexPassword,
        IncorrectDomainName,
        IncorrectUserNameOrPassword,
        LicenseIssue,
        MustChangePassword,
        PasswordExpired,
        ServerUnavailable,
        Unauthorized,
        UserNotInDomain,
        UserWithoutRoles,
        PasswordExpired_AccountAccessMoreThanSixMonth,
        Success,
        WrongPassword
    }

    public enum UrlContent
    {
        Forms,
        PointerLock,
        Popups,
        SameOrigin,
        Scripts,
        TopNavigation
    }

    /// <summary>
    /// Alphabetical, so names shared with OriginType carry other numbers: NVR is 8 here and 2
    /// there, ArchiveAgent 2 here and 6 there.
    /// </summary>
    public enum VideoAIServerType
    {
        AccessControl,
        ApplicationServer,
        ArchiveAgent,
        Device,
        EventServer,
        FacialRecognitionServer,
        InternetGateway,
        NeuralLPR,
        NVR,
        RasAgent,
        RNVRCluster,
        VASServer,
        VaxAccessControlServer,
        VideoAnalyticsServer
    }

    public enum VideoEncodings
    {
        H264,
        H265,
        JPEG,
        MPEG4
    }

    /// <summary>
    /// LIVE is 0 here while VideoModeType puts PLAYBACK at 0, so a numeric cast between the two
    /// swaps the modes.
    /// </summary>
    public enum VideoMode
    {
        LIVE,
        PLAYBACK
    }

    /// <summary>
    /// All is -1 and Unknown 0, outside every positive code, and Unknown is what default(EventType)
    /// holds. Explicit values fall in numeric bands, each opened by a round decimal base and
    /// followed by hex literals counting up from it; for explicit values only the written number
    /// matters, not where the member is declared.
    /// </summary>
    public enum EventType
    {
        All = -1,
        Unknown = 0,
        /// <summary>
        /// AggrigateEvent is 0x1, the only code between Unknown and the 100 band.
        /// </summary>
        AggrigateEvent = 0x1,
        /// <summary>
        /// 0x64 = 100 opens the first band: AudioTrigger 101 through StreamLoss 105, then
        /// RelayOutput 0x6b = 107, leaving 106 without a member.
        /// </summary>
        VMD = 0x64,
        AudioTrigger = 0x65,
        DigitalInput = 0x66,
        Rule = 0x67,
        SignalLoss = 0x68,
        StreamLoss = 0x69,
        RelayOutput = 0x6b,
        UserAlarm = 200,
        /// <summary>
        /// 0x12c = 300 opens the 300 band, which ends at LowPressure 0x131 = 305.
        /// </summary>
        StorageFailure = 0x12c,
        StorageInitializing = 0x12d,
        FanFailure = 0x12e,
        PowerSupplyFailure = 0x12f,
        TemperatureCritical = 0x130,
        LowPressure = 0x131,
        /// <summary>
        /// Recording 400 is followed by 0x191 to 0x198, which are 401 to 408.
        /// </summary>
        Recording = 400,
        RecordingInterval = 0x191,
        RecordingStreamFailure = 0x192,
        NoStorageSettings = 0x193,
        NoRecordingSettings = 0x194,
        RecordingTrack = 0x195,
        AllStorageFailure = 0x196,
        NoArchiveStorageSettings = 0x197,
        AllArchiveStorageFailure = 0x198,
        /// <summary>
        /// After Configuration 500, AppServerFilesPathUpdated 0x1f5 is 501, then
        /// DeviceConfigurationChanged jumps to 0x1fe = 510 and AutoArchive 0x1ff is 511.
        /// </summary>
        Configuration = 500,
        AppServerFilesPathUpdated = 0x1f5,
        DeviceConfigurationChanged = 0x1fe,
        AutoArchive = 0x1ff,
        DeviceStatus = 600,
        KeepAlive = 0x259,
        PTZ = 700,
        PTZLock = 0x2bd,
        Schedule = 800,
        /// <summary>
        /// 0x3df to 0x3e2 after Upgrade 990 are 991 to 994.
        /// </summary>
        Upgrade = 990,
        UpgradeAvailable = 0x3df,
        UpgradeUploadComplete = 0x3e0,
        UpgradeFileVerify = 0x3e1,
        UpgradeFailure = 0x3e2,
        Instruction = 1100,
        /// <summary>
        /// These four are 12001 to 12004, next to ProcedureFileUploadComplete 0x2ee0 = 12000
        /// further down, though declared here among the 1000s.
        /// </summary>
        AlarmIsTriggered = 12001,
        AlarmIsHandled = 12002,
        AlarmEscalation = 12003,
        AlarmExpiration = 12004,
        Bookmark = 1200,
        QuickSetup = 1402,
        LicenseFailure = 1403,
        UserSession = 1500,
        /// <summary>
        /// Backup 0x7d1 to BackupUploadComplete 0x7d3 are 2001 to 2003 after BackupFailure 2000;
        /// ReplicationFailure 0x7e4 is 2020.
        /// </summary>
        BackupFailure = 2000,
        Backup = 0x7d1,
        BackupRestore = 0x7d2,
        BackupUploadComplete = 0x7d3,
        ReplicationFailure = 0x7e4,
        /// <summary>
        /// 0x898 = 2200, the same number as SourceType.Authentication; ExportMedia 0x960 = 2400 and
        /// BulkOperation 0x9c4 = 2500 follow.
        /// </summary>
        AuthenticationMode = 0x898,
        ExportMedia = 0x960,
        BulkOperation = 0x9c4,
        EventSubsciptionFailure = 3020,
        NtpServiceFailure = 3025,
        SnmpServiceFailure = 3030,
        LowDiskSpace = 3050,
        Shutdown = 3060,
        SqlServiceStatus = 3070,
        /// <summary>
        /// 0xbff, 0xc00 and 0xc01 are 3071 to 3073, filling the gap between SqlServiceStatus 3070
        /// and VMSDatabaseStatus 3074.
        /// </summary>
        SqlServiceInstanceFailure = 0xbff,
        SqlServiceAuthentication = 0xc00,
        SqlServiceNetworkFailure = 0xc01,
        VMSDatabaseStatus = 3074,
        VMSDashboardSamplingDatabaseStatus = 3075,
        VMSAlarmDatabaseStatus = 3076,
        VMSPartnerIntegrationDatabaseStatus = 3077,
        DatabaseStatus = 3078,
        /// <summary>
        /// Intrusion 4000 opens the analytics band; LineCrossing 0xfa1 through AdvancedVmd 0xfa9
        /// are 4001 to 4009.
        /// </summary>
        Intrusion = 4000,
        LineCrossing = 0xfa1,
        Tailgating = 0xfa2,
        Loitering = 0xfa3,
        Crowding = 0xfa4,
        Counting = 0xfa5,
        SuspiciousObject = 4006,
        RemovedAssetProtection = 0xfa7,
        SlipAndFall = 0xfa8,
        AdvancedVmd = 0xfa9,
        /// <summary>
        /// 4010 has no member; ImageTooBlurry 4011 continues, and 0xfac to 0xfb3 are 4012 to 4019.
        /// </summary>
        ImageTooBlurry = 4011,
        ImageTooDark = 0xfac,
        ImageTooBright = 0xfad,
        GlobalSceneChanged = 0xfae,
        QueueLength = 0xfaf, 
        ImageColorCast = 0xfb0,
        heartbeat = 0xfb1,
        DefocusDetection = 0xfb2,
        FightDetector = 0xfb3,
        PeopleDetection = 4025,
        DensityDetection = 4026,
        FastMoving = 4027,
        Dwell = 4028,
        PeopleCounting = 4029,
        /// <summary>
        /// 0xfbe and 0xfbf are 4030 and 4031, between PeopleCounting 4029 and the tamper pair 4032
        /// and 4033.
        /// </summary>
        CameraConnectionLost = 0xfbe,
        NvrConnectionLost = 0xfbf,
        /// <summary>
        /// Camera-side members take the even code and server-side ones the odd code after it:
        /// LineCrossing 4034 and 4035, Intrusion 4036 and 4037, up to AssetRemoved 4042 and 4043.
        /// </summary>
        CameraAnalyticsLineCrossing = 4034,
        CameraAnalyticsIntrusion = 4036,
        CameraAnalyticsSuspiciousObject = 4038,
        CameraAnalyticsLoitering = 4040,
        CameraAnalyticsAssetRemoved = 4042, 
        ServerAnalyticsLineCrossing = 4035,
        ServerAnalyticsIntrusion = 4037,
        ServerAnalyticsLoitering = 4041,
        ServerAnalyticsSuspiciousObject = 4039,
        ServerAnalyticsTamperImageTooBright = 4033,
        ServerAnalyticsTamperSceneChanged = 4032,
        ServerAnalyticsAssetRemoved = 4043,
        Blurring = 4044, 
        /// <summary>
        /// Declared after 4044 but numbered 4020 to 4024, directly below PeopleDetection 4025.
        /// </summary>
        VideoAnalytics = 4020,
        FaceDetection = 4021,
        LicensePlate = 4022,
        WrongDirection = 4023,
        AbnormalBehavior = 4024,
        /// <summary>
        /// MovingPerson 4101 opens a second analytics run; 0x1006 is 4102 and 0x104C,
        /// CMSServerDisconnect, is 4172, with gaps such as 0x1009 to 0x100e having no member.
        /// </summary>
        MovingPerson = 4101,
        LineCrossingPerson = 0x1006,
        VehicleMotion = 0x1007,
        LineCrossingVehicle = 0x1008,
        StoppedVehicle = 0x100f,
        TailgatingPerson = 0x1014,
        TailgatingVehicle = 0x1015,
        GroupedPeople = 0x1016,
        ViCommunicationDown = 0x1022,
        VideoTransmissionTerminated = 0x102f,
        TrafficCongestion = 0x103A,
        TrafficCongestionEnd = 0x103B,
        ObjectLighting = 0x103d,
        DirectionalMotion = 0x103e,
        IllegalParking = 0x103f,
        DoubleLineCrossing = 0x1040,
        FallDetection = 0x1041,
        DuressDetection = 0x1042,
        VehicleDetection = 0x1043,
        TemperatureWarning = 0x1044,
        TemperatureAlarm = 0x1045,
        SectionAlarm = 0x1046,
        TemperatureDifferenceWarning = 0x1047,
        TemperatureDifferenceAlarm = 0x1048,
        WithoutMaskAlarm = 0x1049,
        CMSConnectionFailure = 0x104A,
        CMSConnectionFailureClose = 0x104B,
        CMSServerDisconnect = 0x104C,
        /// <summary>
        /// Here the server member takes the odd 4069 and the camera one the even 4070, the reverse
        /// of the 4034 to 4043 pairs.
        /// </summary>
        ServerAnalyticsCrowding = 4069,
        CameraAnalyticsCrowding = 4070,
        /// <summary>
        /// 0x1388 to 0x138F are 5000 to 5007.
        /// </summary>
        AbnormalSound = 0x1388,
        Shouting = 0x1389,
        LowNoise = 0x138a,
        GunShot = 0x138b,
        BabyCrying = 0x138c,
        GlassBreaking = 0x138d,
        DogBarking = 0x138e,
        VehicleSound = 0x138F,
        /// <summary>
        /// LicenseUpdate 0x1771 is 6001; ClusterMaintenance and ClusterSyncFailure are 0x1B58 =
        /// 7000 and 7001, and ExternalEvent 8000 is followed by 0x1F41 = 8001.
        /// </summary>
        RedundantActive = 6000,
        LicenseUpdate = 0x1771,
        ClusterMaintenance = 0x1B58,
        ClusterSyncFailure = 0x1B59,
        ExternalEvent = 8000,
        PartnerEventListenerDisconnected = 0x1F41,
        /// <summary>
        /// 0x2328 to 0x232b are 9000 to 9003.
        /// </summary>
        MapFileUploadComplete = 0x2328,
        PLCInstruction = 0x2329,
        EmailSendFailure = 0x232a,
        EmailSendFailureClose = 0x232b,
        /// <summary>
        /// 0x2710 = 10000 opens a run through 0x271E = 10014; MobileDeviceRegistrationStatus 0x2AF9
        /// is 11001.
        /// </summary>
        DashboardRamCpuUsageSampling = 0x2710,
        NvrLatency = 0x2711,
        DuplicateLoginAlert = 0x2712,
        ForceLogout = 0x2713,
        Logout = 0x2714,
        VideoExportUsageSampling = 0x2715,
        DefaultUserPasswordAlert = 0x2716,
        DefaultDevicePasswordAlert = 0x2717,
        LoginFailAlert = 0x2718,
        AccessViolationAlert = 0x2719,
        DefaultUserPasswordRemove = 0x271a,
        DefaultDevicePasswordRemove = 0x271b,
        DashboardSQLRamCpuUsageSampling = 0x271C,
        HardDiskDriveSampling = 0x271D,
        CurrentLoggedInUser = 0x271E,
        MobileDeviceRegistrationStatus = 0x2AF9,
        ProcedureFileUploadComplete = 0x2ee0,
        /// <summary>
        /// LPR 12100 and AccessControl 12101 continue at VAXActionPlanState 12102 through
        /// TWACommunication 12109 further down.
        /// </summary>
        LPR = 12100,
        AccessControl = 12101,
        UppDateExpiration = 13000,
        OpenAlarmCountEvent = 14000,
        /// <summary>
        /// 0x3a98 is 15000; the archiving members below run 15101 to 15108, leaving 15001 to 15100
        /// without members.
        /// </summary>
        ArchiveJobStatus = 0x3a98,
        ArchiverCommunicationFailure = 15101,
        NASCommunicationFailure = 15102,
        ArchivingLocationDoesNotExist = 15103,
        AdvancedLogCollectionMode = 15104,
        MaintenanceVolume = 15105,
        MaintenanceNoStorage = 15106,
        IsNvrVersionNewer = 15107,
        ArchiveTask = 15108,
        /// <summary>
        /// 0x3E80 = 16000, unlike SourceType.VMDCCommand at 6000, so casting one VMDCCommand to the
        /// other enum does not give the matching member.
        /// </summary>
        VMDCCommand = 0x3E80, 
        VAXActionPlanState = 12102,
        FacialRecognition = 12103,
        AnalyticsServicesAssetRemoved = 12104,
        AnalyticsServicesCrowding = 12105,
        AnalyticsServicesIntrusion = 12106,
        AnalyticsServicesLoitering = 12107,
        AnalyticsServicesSuspiciousObject = 12108,
        TWACommunication = 12109,
        /// <summary>
        /// Car, Bus and the other classes take 4045 and 4046, then 4051 to 4056, so 4047 to 4050
        /// have no member.
        /// </summary>
        AnimalDetection = 4045,
        Car = 4046,
        Bus = 4051,
        Van = 4052,
        Truck = 4053,
        Motorcycle = 4054,
        Bicycle = 4055,
        Other = 4056,

        /// <summary>
        /// AccessControlLiveEvents has no literal and becomes -5, one past VehicleDetectionGroup;
        /// both are negative like All.
        /// </summary>
        VehicleDetectionGroup = -6,
        AccessControlLiveEvents,
        /// <summary>
        /// 20001 to 20065 are numbered explicitly; 20041 to 20043, 20063 and 20064 are not
        /// assigned.
        /// </summary>
        AppServerConnectivityFail = 20001,
        ArchiveDestUnavailable = 20002,
        ArchiveJobError = 20003,
        ArchiveJobFailure = 20004,
        ArchiveProgress = 20005,
        CameraAccessFailure = 20006,
        CameraLinkFailed = 20007,
        CameraLinkFailedStop = 20008,
        CameraVideoNotReceivedWarning = 20009,
        Congestion = 20010,
        DatabaseBackupFailed = 20011,
        DatabaseMemoryLimitExceeded = 20012,
        DeviceOperationalFailure = 20013,
        FailoverNotSynced = 20014,
        FailoverSwitching = 20015,
        GatewayAccessFailure = 20016,
        GatewayBgChange = 20017,
        GroupArchiveProgress = 20018,
        HealthCheckError = 20019,
        JmsConnectionClosed = 20020,
        LicenseExpired = 20021,
        LocalDiskFull = 20022,
        ModelChanged = 20023,
        NoVideoData = 20024,
        NvrVersionMismatch = 20025,
        NvrVersionNewer = 20026,
        NvrVersionOlder = 20027,
        PlaneStartEventReport = 20028,
        QueueSystemPartition = 20029,
        QueueingManagerIsNotRunning = 20030,
        RecordingError = 20031,
        RecordingHDMIsUnavailable = 20032,
        RemoteCameraError = 20033,
        RemoteCameraIsDisconnected = 20034,
        RemoteCameraIsMaintenanceMode = 20035,
        RemoteServerError = 20036,
        RemoteServerIsDown = 20037,
        RemoteServerIsOffline = 20038,
        RremoteServicesDisconnected = 20039,
        SchedulerStartEventReport = 20040,
        SecurityGroupEssentialResourcesAreOnline = 20044,
        SecurityGroupHasBeenArmed = 20045,
        SecurityGroupHasBeenDisarmed = 20046,
        SecurityGroupHasBeenDisarmedTo = 20047,
        SecurityGroupIsOffline = 20048,
        SecurityGroupIsOnline = 20049,
        SecurityGroupLostEssentialResource = 20050,
        ServerAccessFailure = 20051,
        ServerSettingsCPUUsage = 20052,
        ServerSettingsRamUsage = 20053,
        ServerShuttingDown = 20054,
        SqlMemoryLimitExceeded = 20055,
        StreamAccessFailure = 20056,
        StreamingIPChanged = 20057,
        TimeSyncFailure = 20058,
        User = 20059,
        VideoAIJobFailed = 20060,
        VideoAIJobStopped = 20061,
        Dashboard = 20062,
        NotifyVax = 20065,
        // The Configuration module (006) uses these.
        ArchivingCommunicationFailure,
        AudioAbnormalDetection,
        AudioLevelDetection,
        AvalancheSuppression,
        Camera,
        CameraCommunicationFailure,
        CarDetection,
        Changed,
        DeviceManager,
        ExternalPartner,
        HumanDetection,
        ImportUpdateCompleteProgress,
        IvColorCastDetection,
        IvCounting,
        IvCrowd,
        IvDensity,
        IvDirectionMotion,
        IvDoubleLineCrossing,
        IvDuressDetection,
        IvEnterExit,
        IvFallDetection,
        IvIllegalPark,
        IvLoitering,
        IvObjectLeft,
        IvObjectLeft2,
        IvObjectRemoveGone,
        IvPeopleCount,
        IvRapidMotion,
        LprEvent,
        MotionDetection,
        Notification,
        NvrCommunicationFailure,
        ObjectLeft,
        ObjectRemoveGone,
        OpenAlarmCount,
        OperationDb,
        OperationalDatabase,
        PeopleCount,
        RecordingGroup,
        RecordingProblem,
        Relay,
        SensorState,
        SocialDistance,
        TdSceneChange,
        TdTooBlurry,
        TdTooBright,
        TdTooDark,
        Temperature,
        TemperatureAdvanceAlarm,
        UpgradeCompleteInfo,
        // Search (009) and the alarm view models (002) use these.
        VMDDetected,
        VehiclePlateDetectionEvent,
        MotionDetected,
        EventAnalytics,
        FaceRecognized,
        FaceDetected,
        DeviceEvent,
        RtspEventStart,
        RtspEventEnd,
        LprWatchListMatched,
        VaxAlarmInput,
        AccessControllerEvent,
        AccessControllerDeviceEvent,
        AccessControllerAlarmEvent,
        AccessControllerManualActionEvent,
        NetworkVideoRecorderAlarmEvent,
        NetworkVideoRecorderDeviceEvent,
        RoutedGenericEvent,
        RoutedGenericDeviceEvent,
        VMSGenericEvent,
        VMSGenericDeviceEvent,
        MP_MOTION_SDP_START,
        AI_EVENT_HUMAN_DETECTION,
        AI_EVENT_VEHICLE_DETECTION,
        VIDEO_LOSS,
        GeneralDataChanged,
        // 006's advanced view models (DravavikEventHelper, PartnerEventHelper) use these.
        CMSAlarm,
        ExternalAlarmIsActivated,
        CameraGoesOnline,
        NvrGoesOnline,
        DatabaseStatusChanged,
        OpenAlarmsLimitExceeded,
        ExternalPartnerEvent,
        PathConditionAction,
        NvrIsOnline,
        NvrStatusChange,
        DeviceIsOnline,
        CameraStatusChange,
        PartnerOnline,
        PartnerStatusChange,
        StreamIsOnline,
        CameraStreamConnectionStatusChanged,
        CameraClientConnected,
        CameraStreamConnectionChanged,
        ServerIsOnline,
        ServerStatusChange,
        PartnerLprMatchEvent,
        PartnerAccessControlEvent,
        PartnerFacialRecognitionEvent,
        AccessListModified,
        EventChanged,
        RestorePasswordReset,
        RestoreNvrSuccess,
        Connection,
        // 006's alarms page (Advanced/Alarms/AlarmDetailVm) uses these.
        AnyEvent,
        AllGroupEvents,
        DatabaseStatusChangedEvent,
        ApplicationStatusChangedEvent,
        LprPlate,
        AccessControlCardholder,
        PartnerHeartbeat,
        LprDuplicateCancelEvent,
        LprDuplicateDetectEvent,
        LprListDatabaseDeleteEvent,
        LprListDatabaseInsertEvent,
        LprOthersEvent,
        LprTestEvent,
        VehiclePlateNotDetectedEvent,
        StorageUsageThresholdEvent,
        // Used by 006 DravavikEventVm (the event picker of rules and recording plans): the
        // events it offers and the stored rule types they map to (TransformEventType).
        DigitalInputPresence,
        AlarmEvent,
        AlarmSeverityChange,
        ValWatchdogEvent,
        EquipmentLost,
        ValWatchdogOutOfService,
        EquipmentOutOfService,
        ValEquipmentStateActivated,
        EquipmentActive,
        ValEquipmentStateDeactivated,
        EquipmentInActive,
        ValEquipStateOffline,
        EquipmentOptionalOffline,
        ValWatchdogOnline,
        EquipmentCommunicationError,
        VideoLoss,
        TimelapseRecordingStarted,
        BasicCmsMappingReceived,
        UpdateStatusDatabase,
        // Used by 006's alarms page (AlarmResourceVm: a serial-state condition's extra data).
        SerialState,
        // Used by 006's recording plans (RecordingConfigVm: the condition that the plan's schedule starts).
        ScheduleStart
    }
}

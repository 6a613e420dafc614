/*
 * Holds the relative REST paths the configuration client uses to reach the application server's v1
 * API, grouped by feature area. Each entry is a const string. Entries containing {0} or {1} are
 * composite-format templates whose holes take an id or a query value, for example
 * string.Format(GetStreamUrl, 42) gives "/AppServer/api/v1/streams/42". Entries without holes are
 * used as they stand. The PTZ group starts at /ptz rather than /AppServer/api/v1.
 */
namespace Dravavik.Configuration.Constants
{
    public static class ConfigUrls
    {
        #region Video Resources
        public const string VideoResourceUpdateUrl = "/AppServer/api/v1/videos/{0}";
        /// <summary>
        /// Same base as VideoResourceUpdateUrl, plus a literal version segment after the id. Only
        /// {0} is formatted, and the version part is fixed text.
        /// </summary>
        public const string VideoResourceUpdateUrlV2 = "/AppServer/api/v1/videos/{0}/version/25.100";
        public const string ResourceStreamUrl = "/AppServer/api/v1/resources/{0}/streams";
        public const string StreamOptionsUrl = "/AppServer/api/v1/video-streams/{0}/options";
        /// <summary>
        /// CompatibleStreamOptionsUrl is keyed by a video id, while StreamOptionsUrl above is keyed
        /// by a video-stream id, so the two take different ids.
        /// </summary>
        public const string CompatibleStreamOptionsUrl = "/AppServer/api/v1/videos/{0}/compatible-options";
        public const string StreamProtocolUrl = "/AppServer/api/v1/videos/{0}/streaming-protocol"; 
        public const string GetStreamUrl = "/AppServer/api/v1/streams/{0}";
        public const string VideoStreamUrl = "/AppServer/api/v1/video-streams/{0}"; 
        public const string GetSchedulesUrl = "/AppServer/api/v1/schedules";
        /// <summary>
        /// RecScheduleInfoUrl is GetSchedulesUrl with one schedule id appended, so the collection
        /// and its single items share a base path.
        /// </summary>
        public const string RecScheduleInfoUrl = "/AppServer/api/v1/schedules/{0}";
        public const string ViewConfigUrl = "/AppServer/api/v1/views";
        #endregion

        #region Resources
        /// <summary>
        /// All three relay-output paths take the relay output's id in {0} and differ only in the
        /// final segment: options, settings or state.
        /// </summary>
        public const string RelayOutputOptions = "/AppServer/api/v1/relay-outputs/{0}/options";
        public const string RelayOutputSettings = "/AppServer/api/v1/relay-outputs/{0}/settings";
        public const string RelayOutputState = "/AppServer/api/v1/relay-outputs/{0}/state";
        /// <summary>
        /// Same string as GetResourceUrl further down. Formatting either with id 5 gives
        /// "/AppServer/api/v1/resources/5".
        /// </summary>
        public const string ResourcesUrl = "/AppServer/api/v1/resources/{0}";
        #endregion

        #region ExecuteActionPlan
        /// <summary>
        /// Takes two arguments in order: {0} fills the resource segment and {1} the action-plan
        /// segment. For example, arguments 3 and 9 give ".../resource/3/execute-action-plan/9".
        /// </summary>
        public const string ExecuteActionPlan = "/AppServer/api/v1/access-controller/resource/{0}/execute-action-plan/{1}";
        #endregion

        #region Get and change related resource
        /// <summary>
        /// The read path sits under lpr/{0}, while the matching change path sits under
        /// partners/{0}. Callers format them with ids from those respective segments.
        /// </summary>
        public const string GetRelatedResources = "/AppServer/api/v1/lpr/{0}/get-related-resources";
       public const string ChangeRelatedResources = "/AppServer/api/v1/partners/{0}/change-related-resource";
        #endregion

        #region Channel pairing
        /// <summary>
        /// Tour paths follow the collection/item pattern: the plain path has no hole, and
        /// TourByIdConfigUrl adds the tour id.
        /// </summary>
        public const string ToursConfigUrl = "/AppServer/api/v1/tours";
        public const string TourByIdConfigUrl = "/AppServer/api/v1/tours/{0}"; 
        #endregion

        #region Resource Groups
        public const string ResourceGroupsUrl = "/AppServer/api/v1/resource-groups";
        /// <summary>
        /// Two fixed paths below the resource-groups collection, one for the nested tree and one
        /// for group nodes. Neither takes an argument.
        /// </summary>
        public const string ResourceGroupsNestedTreeUrl = "/AppServer/api/v1/resource-groups/tree";
        public const string ResourceGroupNodesUrl = "/AppServer/api/v1/resource-groups/resource-group-node"; 
        #endregion

        #region PTZ
        /// <summary>
        /// These paths have no /AppServer/api/v1 prefix. The goto and start paths have no hole.
        /// </summary>
        public const string PTZPresetGoToKey = "/ptz/presets/goto";
        /// <summary>
        /// The token goes into the query string. string.Format inserts it without URL-encoding, so
        /// a token containing "&amp;" or a space appears in the query as written.
        /// </summary>
        public const string PTZDeleteKey = "/ptz/presets?presetToken={0}";
        public const string PTZTourDeleteKey = "/ptz/preset-tours?presetTourToken={0}";
        public const string PTZPlayKey = "/ptz/preset-tours/start"; 
        #endregion
        //Get resources
        public const string GetResourceUrl = "/AppServer/api/v1/resources/{0}";

        //Maximum preset length
        public const string MaxPresetUrl = "/AppServer/api/v1/videos/{0}/ptz/presets/max";

        #region Web pages
        /// <summary>
        /// Web pages, maps and procedures below are plain collection paths with no holes. Any id or
        /// file detail is not part of these strings.
        /// </summary>
        public const string WebPagesUrl = "/AppServer/api/v1/urls";
        #endregion

        #region Maps
        public const string MapsUrl = "/AppServer/api/v1/maps";
        public const string MapFilesUrl = "/AppServer/api/v1/map-files";
        public const string MapIconUrl = "/AppServer/api/v1/map-icon-files"; 
        #endregion

        #region SOP and SOP files
        public const string ProcedureUrl = "/AppServer/api/v1/procedure";
        public const string ProcedureFilesUrl = "/AppServer/api/v1/procedure-files";
        #endregion

        #region Create Devices
        /// <summary>
        /// Discovery and the device collection are fixed paths. SaveDevicesUrl adds a device id to
        /// the collection path.
        /// </summary>
        public const string DevicesDiscoveryUrl = "/AppServer/api/v1/discovery/devices";
        public const string DevicesUrl = "/AppServer/api/v1/devices";
        public const string SaveDevicesUrl = "/AppServer/api/v1/devices/{0}";
        public const string NVRProvider = "/AppServer/api/v1/nvrs/{0}/providers";
        /// <summary>
        /// In each path below, {0} sits in the nvrs segment, so every device-creation path is
        /// formatted with the id of the NVR under which devices are added.
        /// </summary>
        public const string CreateDevicesUrl = "/AppServer/api/v1/nvrs/{0}/devices/custom";
        public const string CreateMobileUrl = "/AppServer/api/v1/nvrs/{0}/mobile";
        public const string CreateGenericDevicesUrl = "/AppServer/api/v1/nvrs/{0}/devices/stream-only";
        public const string BulkCreateDevicesUrl = "/AppServer/api/v1/nvrs/{0}/devices/bulk-add"; 
        #endregion

        #region Device Details
        /// <summary>
        /// Bulk move and bulk delete paths have no hole, so the devices they act on are not part of
        /// the path.
        /// </summary>
        public const string BulkRemoveDevicesUrl = "/AppServer/api/v1/devices/bulk-delete";
        public const string BulkMoveDevicesUrl= "/AppServer/api/v1/devices/bulk-move";
        /// <summary>
        /// Same string as DefaultPassword in the CyberSecurity group.
        /// </summary>
        public const string SetDefaultPassword= "/AppServer/api/v1/devices/default-password";
        public const string DevNWDetails = "/AppServer/api/v1/devices/{0}/physical-network-interfaces";

        /// <summary>
        /// From here to SyncDevice and DeviceEventModes, {0} takes a device id, and each path adds
        /// its own segment after devices/{0}. ReplaceDevice follows the same pattern.
        /// </summary>
        public const string GetSupportedOnvifProfiles = "/AppServer/api/v1/devices/{0}/extra-capabilities";
        public const string preferredOnvifProfile = "/AppServer/api/v1/devices/{0}/preferred-service-version";
        public const string SyncDevice = "/AppServer/api/v1/devices/{0}/sync";
        public const string DeviceEventModes = "/AppServer/api/v1/devices/{0}/event-mode";
        public const string GenericStreamUrl = "/AppServer/api/v1/generic-streams"; 
        public const string ReplaceDevice = "/AppServer/api/v1/devices/{0}/approve-unique-id"; 
        #endregion

        #region AccessControl Configuration
        public const string PartnerTypes = "/AppServer/api/v1/partners/get-all-partner-type";
        /// <summary>
        /// CheckPartner and CreatePartner take an NVR id. The other partner paths below take a
        /// partner id in the partners/{0} segment.
        /// </summary>
        public const string CheckPartner = "/AppServer/api/v1/nvrs/{0}/partners/check-partner-device-communication";
        public const string CreatePartner = "/AppServer/api/v1/nvrs/{0}/partners/custom";
        /// <summary>
        /// {1} follows the "?", so the second argument supplies the whole query text. For example,
        /// arguments 7 and "a=1" give ".../vax-resources/7?a=1". An empty second argument leaves a
        /// trailing "?".
        /// </summary>
        public const string AccessControlUrl = "/AppServer/api/v1/access-controller/vax-resources/{0}?{1}";
        public const string PartnerResources = "/AppServer/api/v1/partners/{0}/get-partner-resources";
        /// <summary>
        /// Uses the partners segment, unlike GetRelatedResources, whose path uses lpr with the same
        /// tail.
        /// </summary>
        public const string RelatedResources = "/AppServer/api/v1/partners/{0}/get-related-resources";
        public const string UpdatePartnerResources = "/AppServer/api/v1/partners/{0}/update-partner-resource";
        public const string RefreshUserInfo = "/AppServer/api/v1/access-controller/sync-user/{0}";
        public const string UpdateRelatedResources = "/AppServer/api/v1/partners/{0}/update-related-resource";
        #endregion

        #region Audio resources    
        /// <summary>
        /// Audio paths mirror the video ones: audio-streams/{0} takes a stream id, and audios/{0}
        /// takes an audio resource id. AudioCopySettingsUrl has no hole.
        /// </summary>
        public const string AudioStreamOptionsUrl = "/AppServer/api/v1/audio-streams/{0}/options";
        public const string AudioRecordingSettingsUrl = "/AppServer/api/v1/audios/{0}/recording-settings";
        public const string AudioResourceUpdateUrl = "/AppServer/api/v1/audios/{0}";
        public const string AudioStreamUpdateUrl = "/AppServer/api/v1/audio-streams/{0}"; 
        public const string AudioStreamProtocolUrl = "/AppServer/api/v1/audios/{0}/streaming-protocol";
        public const string AudioCopySettingsUrl = "/AppServer/api/v1/audios/copy-settings";

        #endregion

        #region Speaker Resource
        /// <summary>
        /// {0} takes the id of the audio output resource.
        /// </summary>
        public const string SpreakerResourceUpdateUrl = "/AppServer/api/v1/audios-output/{0}"; 
        #endregion

        #region NVR Discovery
        /// <summary>
        /// All discovery, cluster and gateway paths here are fixed except GatewayDeviceUrl, whose
        /// {0} is the NVR id in the nvrs segment.
        /// </summary>
        public const string NvrDiscovery = "/AppServer/api/v1/discovery/nvrs";
        public const string GatewayDiscovery = "/AppServer/api/v1/discovery/viconnet-gateway";
        public const string ClusterUrl = "/AppServer/api/v1/rnvr-cluster";
        public const string AllDeviceDiscovery = "/AppServer/api/v1/discovery";
        public const string GatewayUrl = "/AppServer/api/v1/nvrs/viconnet-gateway";
        public const string GatewayDeviceUrl = "/AppServer/api/v1/nvrs/{0}/devices/viconnet";
        #endregion

        #region Authentication
        public const string AuthenticationServiceUrl = "/AppServer/api/v1/authentication-services";
        /// <summary>
        /// {0} is the id of the authentication service to activate. The service collection itself
        /// is the fixed path above.
        /// </summary>
        public const string AuthServiceActiveUrl = "/AppServer/api/v1/authentication-services/{0}/activate";
        public const string ActiveDirectoryUrl = "/AppServer/api/v1/active-directory";
        public const string ActiveDirectoryTestUrl = "/AppServer/api/v1/active-directory/test";
        public const string EmergencyAuthenticationUrl = "/AppServer/api/v1/emergency";

        #endregion

        #region User and roles
        /// <summary>
        /// Same path as AuthRoleUrl but with the lightweight=true query already included, so
        /// nothing further needs to be formatted.
        /// </summary>
        public const string AuthorizeRolesUrl ="/AppServer/api/v1/authorization-roles?lightweight=true";
        public const string FeatureUrl = "/AppServer/api/v1/features";
        public const string AuthRoleUrl = "/AppServer/api/v1/authorization-roles";
        public const string UserGroupUrl = "/AppServer/api/v1/user-groups";
        /// <summary>
        /// {0} takes the user's id. The bulk add and bulk delete paths have no hole.
        /// </summary>
        public const string ResetUserPassUrl = "/AppServer/api/v1/users/{0}/reset-password";
        public const string AddBulkUserUrl = "/AppServer/api/v1/users/bulk-add";
        public const string BulkRemoveUsersUrl = "/AppServer/api/v1/users/bulk-delete";
        public const string ADUsersUrl = "/AppServer/api/v1/authentication-services/active-directory/users";

        #endregion     

        #region Rule Actions
        public const string Rules = "/AppServer/api/v1/rules";
        public const string Users = "/AppServer/api/v1/users";
        /// <summary>
        /// Presets and PresetTours share the videos/{0}/ptz prefix with MaxPresetUrl, so each takes
        /// the video id.
        /// </summary>
        public const string Presets = "/AppServer/api/v1/videos/{0}/ptz/presets";
        public const string PresetTours = "/AppServer/api/v1/videos/{0}/ptz/preset-tours";
        public const string AuxiliaryCommand = "/AppServer/api/v1/videos/{0}/auxiliary-command";
        /// <summary>
        /// The hole is the query value. string.Format(BulkAlarmStateUrl, true) gives "enabled=True"
        /// with a capital T, because bool formats that way. A lowercase value has to be passed as a
        /// string.
        /// </summary>
        public const string BulkAlarmStateUrl = "/AppServer/api/v1/rules/bulk-state?enabled={0}";
        #endregion

        #region Alarm
        public const string ActiveAlarmUrl = "/AppServer/api/v1/active-alarm-count";
        /// <summary>
        /// Alarm adds one alarm id to the NewAlarm base path. The count, delete-many and bulk paths
        /// are fixed.
        /// </summary>
        public const string Alarm = "/AppServer/api/v1/alarm/{0}";
        public const string NewAlarm = "/AppServer/api/v1/alarm";

        public const string DeleteManyAlarm = "/AppServer/api/v1/alarm-event/delete-many";
        public const string AddBulkAlarmUrl = "/AppServer/api/v1/bulk-alarm";
        #endregion

        #region InternetGateway Settings
        public const string InternetGateway = "/AppServer/api/v1/internet-gateways";
        /// <summary>
        /// {0} is the internet gateway's id. The collection path above has no hole.
        /// </summary>
        public const string InternetGatewaySettings = "/AppServer/api/v1/internet-gateways/{0}/settings"; 
        #endregion

        #region Physical Event
        /// <summary>
        /// Every event-database path is fixed, and none of them carries an id.
        /// </summary>
        public const string EventDatabaseDetails = "/AppServer/api/v1/get-event-database-details";
        public const string EventDatabaseCheckConnection = "/AppServer/api/v1/check-existing-dbconnection";
        public const string EventDatabaseChangeUserCreds = "/AppServer/api/v1/change-user-credentials";
        public const string EventDatabaseCheckRemoteConnection = "/AppServer/api/v1/check-remote-dbconnection";
        public const string EventChangeDatabase = "/AppServer/api/v1/change-databse";
        #endregion

        #region CyberSecurity
        /// <summary>
        /// The bulk-update path extends the access-violation path. PhysicalDevice reads the
        /// application server's own network interfaces and takes no argument.
        /// </summary>
        public const string AccessList = "/AppServer/api/v1/cyber-security/access-violation";
        public const string AccessListBulkUpdate = "/AppServer/api/v1/cyber-security/access-violation/bulk-update";
        public const string DefaultPassword= "/AppServer/api/v1/devices/default-password";
        public const string PhysicalDevice = "/AppServer/api/v1/application-server/physical-network-interfaces"; 
        #endregion

        #region Redundancy
        /// <summary>
        /// {0} is the host value in the query. Like every hole here, it is inserted unescaped.
        /// </summary>
        public const string RedundancyNetworkInterface = "/AppServer/api/v1/redundancy/physical-network-interfaces?host={0}";
        public const string RedundancySetting = "/AppServer/api/v1/redundancy/settings";
        /// <summary>
        /// Quick-setup start, abort and report share the quick-setup base path and have no holes.
        /// </summary>
        public const string QuickSetupStart = "/AppServer/api/v1/quick-setup/start";
        public const string QuickSetupAbort = "/AppServer/api/v1/quick-setup/abort";
        public const string SwitchServer = "/AppServer/api/v1/redundancy/switch";
        public const string QuickSetupReport = "/AppServer/api/v1/quick-setup/report"; 
        #endregion

        #region Archive
        public const string ArchiveUrl = "/AppServer/api/v1/archive-tasks";
        /// <summary>
        /// Ends in "enabled=" with no hole, so the value has to be appended by concatenation.
        /// Passing it to string.Format as an extra argument would leave the string unchanged, since
        /// there is nothing to fill.
        /// </summary>
        public const string ArchiveBulkUpdateUrl = "/AppServer/api/v1/archive-tasks/bulk-state?enabled=";
        public const string ArchiveReportUrl = "/AppServer/api/v1/archive-Task-Report";
        /// <summary>
        /// The report and run-job paths are separate fixed paths, not sub-paths of ArchiveUrl.
        /// </summary>
        public const string ArchiveRunJobUrl = "/AppServer/api/v1/archive-tasks-action";
        #endregion

        #region Backup and Restore
        public const string BackupSettings = "/AppServer/api/v1/backups/settings";
        public const string BackupInfo = "/AppServer/api/v1/backups/info";
        public const string BackupDrives = "/AppServer/api/v1/file-system/drives";
        public const string BackupFileUrl = "/AppServer/api/v1/backup-files";
        /// <summary>
        /// {0} is a file-system path placed in the query. For example, formatting with C:\Data
        /// inserts the backslash and colon as written.
        /// </summary>
        public const string BackupFolders = "/AppServer/api/v1/file-system/folders?path={0}";
        public const string RunBackupNow = "/AppServer/api/v1/backups/run-now";
        public const string TestConnection = "/AppServer/api/v1/nas/test-connection";
        /// <summary>
        /// Server restore lives under backups, like the NVR restore and replace paths that follow.
        /// </summary>
        public const string RestoreAppServer = "/AppServer/api/v1/backups/application-server-restore";
        #endregion

        #region Restore Nvr
        public const string RestoreNvr = "/AppServer/api/v1/backups/nvr-restore";
        public const string ReplaceNvr = "/AppServer/api/v1/backups/nvr-replace";
        #endregion

        #region "Upgrade"
        /// <summary>
        /// Upgrade files and both start paths are fixed, and none of them names a target server or
        /// NVR.
        /// </summary>
        public const string UpgradeFileUrl = "/AppServer/api/v1/upgrade-files";
        public const string UpgradeStartUrl = "/AppServer/api/v1/upgrades/application-server/start";
        public const string UpgradeNvrStartUrl = "/AppServer/api/v1/upgrades/nvrs/start";
        #endregion

        #region "Booster & RAS"

        /// <summary>
        /// Fixed collection path with no arguments.
        /// </summary>
        public const string RasAgentInfoUrl = "/AppServer/api/v1/ras-agents"; 
        #endregion

        #region AppServer
        /// <summary>
        /// Fixed path with no arguments.
        /// </summary>
        public const string AppServerInfoUrl = "/AppServer/api/v1/appserver"; 
        #endregion
    }
}

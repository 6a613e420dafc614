/*
 * Answers authorization questions through read-only properties: per-user Allow flags, Lic-prefixed
 * license values, and the current UserAccount and LicenseInfo. Two streams emit bool and
 * LicenseInfo values for subscribers. AllowControlledMonitors is the only check that takes an
 * argument.
 */
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Contracts;

public interface IAuthZService
{
    IObservable<bool> UpdateStream { get; }

    IObservable<LicenseInfo> AuthUpdateStream { get; }
    /// <summary>
    /// The account is exposed as a Task that callers await; CurrentUserAccount returns a
    /// UserAccount synchronously.
    /// </summary>
    Task<UserAccount> UserAccountTask { get; }
    /// <summary>
    /// Several Allow flags, such as AllowAuditLogs, AllowAlarmManagement and AllowVmdcControl,
    /// share a name with a LicAllow member. The interface keeps the two apart and does not define
    /// how they combine.
    /// </summary>
    bool IsAdmin { get; }
    bool AllowViewOverwrite { get; }
    bool AllowMonitoring { get; }
    bool AllowDashboard { get; }
    bool AllowAlarmManagement { get; }
    bool AllowMediaExport { get; }
    bool AllowConfiguration { get; }
    bool AllowUserManagement { get; }
    bool AllowOverrideMasking { get; }
    bool AllowSearch { get; }
    bool AllowUserSettings { get; }
    bool AllowResourceGroupList { get; }
    bool AllowResourceFlatList { get; }
    bool AllowBookmark { get; }
    bool AllowCreateBookmark { get; }
    bool AllowEditAndDeleteBookmark { get; }
    bool AllowEventQuery { get; }
    bool AllowSaveQuery { get; }
    bool AllowEditAndDeleteEventQuery { get; }
    bool AllowQueryResultOnDoubleClick { get; }
    bool AllowAuditLogs { get; }
    bool AllowCreatingSnapshot { get; }
    bool AllowNetworkDevices { get; }
    bool AllowResources { get; }
    bool AllowSystem { get; }
    bool AllowMaintenance { get; }
    bool AllowNotSync { get; }
    bool AllowAccessList { get; }
    bool AllowAdvanced { get; }
    bool AllowPartnerResources { get; }
    bool AllowDetachWindow { get; }
    bool AllowAlarmMonitorVmdc { get; }
    bool AllowVmdcControl { get; }
    /// <summary>
    /// Unlike the Allow flags around it, this property names a restriction to apply, not an
    /// allowance.
    /// </summary>
    bool ApplyVmdcRestrictions { get; }
    bool AllowedAlarmHandleUser { get; }

    bool AllowTwoWayAudioResource { get; }
    bool AllowWiperAndWasher { get; }

    bool AllowConfigResourceAccess { get; }

    /// <summary>
    /// Separate flags for each dashboard area sit beside the general AllowDashboard flag, so one
    /// area can be checked without the others.
    /// </summary>
    bool AllowDashboardApplicationServer { get; }
    bool AllowDashboardRecordingServers { get; }
    bool AllowDashboardCameras { get; }
    bool AllowDashboardInternetGateways { get; }
    bool AllowDashboardCyberSecurity { get; }
    bool AllowDashboardActivityMapping { get; }

    bool AllowSnapshot { get; }
    bool AllowSendToAll { get; }

    /// <summary>
    /// The check is made per monitor id, not as one flag for all monitors.
    /// </summary>
    bool AllowControlledMonitors(int monitorId);
    
    /// <summary>
    /// Synchronous reads of the same types that UserAccountTask and AuthUpdateStream deliver.
    /// </summary>
    UserAccount CurrentUserAccount { get; }
    LicenseInfo LicenseInfo { get; }

    /// <summary>
    /// Among the Lic members, int properties hold ranges and bool properties hold on/off switches.
    /// </summary>
    int LicMediaDevicesRange { get; }
    
    int LicValnebexMediaDevicesRange { get; }
    
    int LicConcurrentUsersRange { get; }
    
    bool LicAllowActiveDirectory { get; }

    int LicRecordingRetentionRange { get; }

    bool LicAllowEventsFrameworkServer { get; }

    bool LicAllowValnebexNetGateway { get; }

    bool LicAllowRedundancy { get; }

    bool LicAllowFailoverNVRs { get; }

    bool LicAllowVideoAnalyticsServer { get; }

    int LicVideoAnalyticsDevicesRange { get; }

    int LicVideoAnalyticsForensicSearchDevicesRange { get; }

    bool LicAllowThumbnailSearch { get; }

    bool LicAllowEpisodeSearch { get; }

    bool LicAllow360LensDewarp { get; }

    bool LicAllowCentralUpgrade { get; }

    bool LicAllowSystemStatistics { get; }

    bool LicAllowKeypadandPLC { get; }

    bool LicAllowIPV6Support { get; }

    bool LicAllowEventsSearch { get; }

    bool LicAllowMaps { get; }

    bool LicAllowBookmarks { get; }

    bool LicAllowAuditLogs { get; }

    bool LicAllowPartnerIntegration { get; }

    bool LicAllowDravavikDecoder { get; }

    bool LicAllowGeoMaps { get; }

    bool LicAllowCreatingSnapshot { get; }

    bool LicAllowMobileAppToSendStreamingVideo { get; }

    bool LicAllowAlarmManagement { get; }

    bool LicAllowProcedures { get; }

    bool LicAllowIntegrationPartnerLPR_NeuralLabs { get; }

    bool LicAllowNotSync { get; }

    bool LicAllowVAXAccessControl { get; }
    
    bool LicAllowAccessList { get; }

    bool LicAllowThermalRadar { get; }

    bool LicAllowMappedDrive { get; }

    bool LicAllowAutoArchive { get; }

    bool LicAllowAlarmMonitorVmdc { get; }

    bool LicAllowVmdcControl { get; }

    bool LicAllowAutoArchiveOnCloud { get; }

    bool LicAllowVASIntegration { get; }

    bool LicAllowIntegrationPartnerValnebexLPR { get; }

    bool LicAllowIntegrationPartnerFR { get; }
}

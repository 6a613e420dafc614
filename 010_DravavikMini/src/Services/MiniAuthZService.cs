using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Permission set for the standalone player: every capability is switched off, so any shared
    /// module that checks these flags hides or blocks its feature.
    /// </summary>
    public class MiniAuthZService : IAuthZService
    {
        /// <summary>
        /// Nothing ever calls OnNext on this subject, so subscribers to UpdateStream never see a
        /// permission change and keep the all-false values above.
        /// </summary>
        private readonly Subject<bool> _updateSubject = new Subject<bool>();
        public IObservable<bool> UpdateStream => _updateSubject;
        public bool AllowViewOverwrite => false;
        public bool AllowMonitoring => false;
        public bool AllowDashboard => false;
        public bool AllowAlarmManagement => false;
        public bool AllowMediaExport => false;
        public bool AllowConfiguration => false;
        public bool AllowUserManagement => false;
        public bool AllowOverrideMasking => false;
        public bool AllowSearch => false;
        public bool AllowUserSettings => false;
        public bool AllowResourceGroupList => false;
        public bool AllowResourceFlatList => false;
        public bool AllowBookmark => false;
        public bool AllowCreateBookmark => false;
        public bool AllowEditAndDeleteBookmark => false;
        public bool AllowEventQuery => false;
        public bool AllowSaveQuery => false;
        public bool AllowEditAndDeleteEventQuery => false;
        public bool AllowQueryResultOnDoubleClick => false;
        public bool AllowAuditLogs => false;
        public bool AllowCreatingSnapshot => false;
        public bool AllowControlledMonitors(int monitorId) => false;
        public bool AllowNetworkDevices => false;
        public bool AllowResources => false;
        public bool AllowSystem => false;
        public bool AllowMaintenance => false;
        public bool AllowNotSync => false;
        public bool AllowAccessList => false;
        public bool AllowAdvanced => false;
        public bool AllowPartnerResources => false;

        public bool AllowDetachWindow => false;
        public bool AllowAlarmMonitorVmdc => false;
        public bool AllowVmdcControl => false;
        public bool ApplyVmdcRestrictions => false;
        public bool AllowedAlarmHandleUser => false;
        /// <summary>
        /// Callers must handle a null licence and a null user account, because no login or licence
        /// lookup exists here.
        /// </summary>
        public LicenseInfo LicenseInfo => null;
        public UserAccount CurrentUserAccount => null;

        public bool IsAdmin => false;
        public bool AllowTwoWayAudioResource => false;
        public bool AllowWiperAndWasher => false;
        public bool AllowConfigResourceAccess => false;
        public bool AllowDashboardApplicationServer => false;
        public bool AllowDashboardRecordingServers => false;
        public bool AllowDashboardCameras => false;
        public bool AllowDashboardInternetGateways => false;
        public bool AllowDashboardCyberSecurity => false;
        public bool AllowDashboardActivityMapping => false;
        public bool AllowSnapshot => false;
        public bool AllowSendToAll => false;
        public int LicMediaDevicesRange => 0;
        public int LicValnebexMediaDevicesRange => 0;
        public int LicConcurrentUsersRange => 0;
        public int LicRecordingRetentionRange => 0;
        public int LicVideoAnalyticsDevicesRange => 0;
        public int LicVideoAnalyticsForensicSearchDevicesRange => 0;
        public bool LicAllowActiveDirectory => false;
        public bool LicAllowEventsFrameworkServer => false;
        public bool LicAllowValnebexNetGateway => false;
        public bool LicAllowRedundancy => false;
        public bool LicAllowFailoverNVRs => false;
        public bool LicAllowVideoAnalyticsServer => false;
        public bool LicAllowThumbnailSearch => false;
        public bool LicAllowEpisodeSearch => false;
        public bool LicAllow360LensDewarp => false;
        public bool LicAllowCentralUpgrade => false;
        public bool LicAllowSystemStatistics => false;
        public bool LicAllowKeypadandPLC => false;
        public bool LicAllowIPV6Support => false;
        public bool LicAllowEventsSearch => false;
        public bool LicAllowMaps => false;
        public bool LicAllowBookmarks => false;
        public bool LicAllowAuditLogs => false;
        public bool LicAllowPartnerIntegration => false;
        public bool LicAllowDravavikDecoder => false;
        public bool LicAllowGeoMaps => false;
        public bool LicAllowCreatingSnapshot => false;
        public bool LicAllowMobileAppToSendStreamingVideo => false;
        public bool LicAllowAlarmManagement => false;
        public bool LicAllowProcedures => false;
        public bool LicAllowIntegrationPartnerLPR_NeuralLabs => false;
        public bool LicAllowNotSync => false;
        public bool LicAllowVAXAccessControl => false;
        public bool LicAllowAccessList => false;
        public bool LicAllowThermalRadar => false;
        public bool LicAllowMappedDrive => false;
        public bool LicAllowAutoArchive => false;
        public bool LicAllowAlarmMonitorVmdc => false;
        public bool LicAllowVmdcControl => false;
        public bool LicAllowAutoArchiveOnCloud => false;
        public bool LicAllowVASIntegration => false;
        public bool LicAllowIntegrationPartnerValnebexLPR => false;
        public bool LicAllowIntegrationPartnerFR => false;
        public IObservable<LicenseInfo> AuthUpdateStream => _updateSubject.Select(_ => LicenseInfo);
        public Task<UserAccount> UserAccountTask => Task.FromResult(CurrentUserAccount);
    }
}

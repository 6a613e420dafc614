/*
 * Tracks the signed-in user's license modules, feature permissions and account, and answers yes/no
 * or numeric questions about what that user may do. The constructor sets up three subscriptions.
 * The first zips the license, permission and account streams and refreshes the cached account and
 * the set of controllable monitors. The second feeds license changes straight into
 * AuthUpdateStream, and the third clears per-user state on logout. The Lic*, Allow* and role
 * members read those cached fields on every access, so their answers follow the latest pushed
 * data. UserAccountTask lets callers await the matched account.
 */
using Dravavik.Common.Contracts;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Models.App;
using Dravavik.Common.Constants;
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Services;

public class AuthZService : IAuthZService
{
    #region Private fields

    private UserPermissions? _userPermissions;
    private bool _isLoggedIn;
    /// <summary>
    /// Monitor ids the user may control, stored as strings. Null means none, an empty set means
    /// every monitor, and otherwise only the listed ids are allowed.
    /// </summary>
    private HashSet<string>? _allowedMonitors;
    private List<UserAccount>? _userAccounts;
    private readonly IAuthService _authService;
    private IDisposable _disposable;
    /// <summary>
    /// Cache for ApplyVmdcRestrictions, where null means not yet computed. It is reset whenever the
    /// account is reprocessed, when permissions arrive as null, or when the user logs out.
    /// </summary>
    private bool? _isVmdcPermissionRestricted;
    private UserAccount? _currentUserAccount;

    #endregion

    #region Reactive fields

    /// <summary>
    /// Replays the latest value to new subscribers. The value is true when the zipped update
    /// carried permissions and false when it carried null.
    /// </summary>
    private readonly ReplaySubject<bool> _updateSubject = new(1);
    /// <summary>
    /// Completed with the matched account, then replaced by a fresh pending source when permissions
    /// arrive as null.
    /// </summary>
    private TaskCompletionSource<UserAccount?> _taskCompletionSource = new();
    private readonly ReplaySubject<LicenseInfo?> _authUpdateSubject = new(1);

    #endregion

    #region Constructors

    public AuthZService(IGenericService genService, ILicenseService licenseService, IAuthService authService)
    {
        _authService = authService;
        UserAccountTask = _taskCompletionSource.Task;

        // Zip pairs the nth value of each of the three streams, so a refresh runs only after all
        // three have produced a new value. Extra values on one stream wait for the others to catch
        // up.
        _disposable = licenseService
            .LicenseInfoStream
            .Zip(genService.UserPermissionsStream, genService.UserAccounts, (l, u, a) => (l, u, a))
            .Subscribe(v =>
            {
                var (licInfo, uPerms, uAccs) = v;
                _userPermissions = uPerms;
                LicenseInfo = licInfo;
                _userAccounts = uAccs;

                // The account and monitor set are refreshed before the update is signalled, so
                // UpdateStream subscribers read the new state.
                ProcessCurrentUserAccount();
                ProcessAllowedMonitors();
                _updateSubject.OnNext(uPerms is not null);

                // Null permissions hand out a fresh pending task, so code that awaits
                // UserAccountTask afterwards waits for the next account instead of getting the one
                // just resolved.
                if (uPerms is null)
                {
                    _taskCompletionSource = new TaskCompletionSource<UserAccount?>();
                    UserAccountTask = _taskCompletionSource.Task;
                    _isVmdcPermissionRestricted = null;
                }
            });

        // Kept separate from the zip so that license changes reach LicenseInfo and
        // AuthUpdateStream at once, without waiting for permission and account values.
        _ = licenseService
            .LicenseInfoStream
            .Subscribe(l =>
            {
                LicenseInfo = l;
                _authUpdateSubject.OnNext(l);
            });

        _ = _authService
            .LoginStatusStream
            .Subscribe(v =>
            {
                // Only a true-to-false transition clears per-user state, and a repeated false
                // while already logged out does nothing. Permissions and accounts stay cached
                // until the zipped stream replaces them.
                switch (v)
                {
                    case false when _isLoggedIn:
                        _currentUserAccount = null;
                        _isVmdcPermissionRestricted = null;
                        _allowedMonitors = null;
                        _isLoggedIn = false;
                        break;
                    case true:
                        _isLoggedIn = true;
                        break;
                }
            });
    }

    #endregion

    #region Private methods

    private void ProcessCurrentUserAccount()
    {
        // Compares usernames case-insensitively against the auth service's current name. A null
        // list or no match gives null.
        _currentUserAccount = _userAccounts?.FirstOrDefault(u => u.Credentials.Username.EqualsIgnoreCase(_authService.Username));
        _isVmdcPermissionRestricted = null;
        // TrySetResult takes effect only once per source, so later updates change
        // CurrentUserAccount but not an already completed UserAccountTask.
        _taskCompletionSource.TrySetResult(_currentUserAccount);
    }

    private void ProcessAllowedMonitors()
    {
        // Only a ControlledMonitors feature with ReadWrite permission counts, and its ExtraData
        // holds the monitor list. A read-only entry behaves like no entry and clears the set.
        var data = _userPermissions?.Features?
            .FirstOrDefault(v => "ControlledMonitors".EqualsIgnoreCase(v.FeatureName) && v.Permission is FeaturePermissionKind.ReadWrite)?
            .ExtraData;

        try
        {
            // A blank value clears the set. "ALL" becomes an empty set, which
            // means every monitor. "1,,3" becomes {"1","3"}. Entries are not trimmed, so "1, 3"
            // gives {"1"," 3"}.
            if (!string.IsNullOrWhiteSpace(data))
                _allowedMonitors = data.EqualsIgnoreCase("ALL") ?
                    new HashSet<string>() :
                    data.Split(",", StringSplitOptions.RemoveEmptyEntries).ToHashSet();
            else
                _allowedMonitors = null;
        }
        catch
        {
            // ignored
        }
    }

    #endregion

    #region Interface members

    public UserAccount? CurrentUserAccount => _currentUserAccount;

    /// <summary>
    /// Replaced along with the completion source, so code holding an earlier task keeps the old
    /// one. Read the property again to get the current task.
    /// </summary>
    public Task<UserAccount?> UserAccountTask { get; private set; }

    public IObservable<bool> UpdateStream => _updateSubject;

    /// <summary>
    /// Role ids are compared case-insensitively with the admin id. No account or no roles gives
    /// false.
    /// </summary>
    public bool IsAdmin => _currentUserAccount?.AuthorizationRoleIds?.Any(v => AuthConstants.AdminRoleId.EqualsIgnoreCase(v)) ?? default;

    public IObservable<LicenseInfo?> AuthUpdateStream => _authUpdateSubject;
    public LicenseInfo? LicenseInfo { get; private set; }

    /// <summary>
    /// Module Ids are matched with case-sensitive equality, so a module with Id "mdev" is not found
    /// by MDEV.
    /// </summary>
    public int LicMediaDevicesRange => VerifyLicenseRange("MDEV");
    public int LicValnebexMediaDevicesRange => VerifyLicenseRange("VMDEV");
    public int LicConcurrentUsersRange => VerifyLicenseRange("CUSR");
    public bool LicAllowActiveDirectory => VerifyLicensePermission("ADIR");
    public int LicRecordingRetentionRange => VerifyLicenseRange("RRET");
    public bool LicAllowEventsFrameworkServer => VerifyLicensePermission("EFWS");
    public bool LicAllowValnebexNetGateway => VerifyLicensePermission("VNETG");
    public bool LicAllowRedundancy => VerifyLicensePermission("ASRED");
    public bool LicAllowFailoverNVRs => VerifyLicensePermission("RNVR");
    public bool LicAllowVideoAnalyticsServer => VerifyLicensePermission("SAVVI");
    public int LicVideoAnalyticsDevicesRange => VerifyLicenseRange("VASR");
    public int LicVideoAnalyticsForensicSearchDevicesRange => VerifyLicenseRange("VASF");
    public bool LicAllowThumbnailSearch => VerifyLicensePermission("THMS");
    public bool LicAllowEpisodeSearch => VerifyLicensePermission("EPIS");
    public bool LicAllow360LensDewarp => VerifyLicensePermission("IMRV");
    public bool LicAllowCentralUpgrade => VerifyLicensePermission("CUPG");
    public bool LicAllowSystemStatistics => VerifyLicensePermission("STAT");
    public bool LicAllowKeypadandPLC => VerifyLicensePermission("KEYP");
    public bool LicAllowIPV6Support => VerifyLicensePermission("IPV6");
    public bool LicAllowEventsSearch => VerifyLicensePermission("EVNS");
    public bool LicAllowMaps => VerifyLicensePermission("MAPS");
    public bool LicAllowBookmarks => VerifyLicensePermission("BKMK");
    public bool LicAllowAuditLogs => VerifyLicensePermission("ADTLG");
    public bool LicAllowPartnerIntegration => VerifyLicensePermission("PINT");
    public bool LicAllowDravavikDecoder => VerifyLicensePermission("VDECODER");
    public bool LicAllowGeoMaps => VerifyLicensePermission("GMAP");
    public bool LicAllowCreatingSnapshot => VerifyLicensePermission("SNAPSHOT");
    public bool LicAllowMobileAppToSendStreamingVideo => VerifyLicensePermission("MOBSTREAM");
    public bool LicAllowAlarmManagement => VerifyLicensePermission("ALARMMAN");
    public bool LicAllowProcedures => VerifyLicensePermission("PROC");
    public bool LicAllowIntegrationPartnerLPR_NeuralLabs => VerifyLicensePermission("LPRNEURAL");
    public bool LicAllowNotSync => VerifyLicensePermission("NOTSYNC");
    public bool LicAllowVAXAccessControl => VerifyLicensePermission("VAXACCCONT");
    public bool LicAllowAccessList => VerifyLicensePermission("ACCLIST");
    public bool LicAllowThermalRadar => VerifyLicensePermission("THERRADAR");
    public bool LicAllowMappedDrive => VerifyLicensePermission("MAPPDRIVE");
    public bool LicAllowAutoArchive => VerifyLicensePermission("AUTARCHIVE");
    public bool LicAllowAlarmMonitorVmdc => VerifyLicensePermission("ALAMONVMDC");
    public bool LicAllowVmdcControl => VerifyLicensePermission("VMDCCONTROL");
    public bool LicAllowAutoArchiveOnCloud => VerifyLicensePermission("AUTARCHIVEONCLOUD");
    public bool LicAllowVASIntegration => VerifyLicensePermission("VASIntegration");
    public bool LicAllowIntegrationPartnerValnebexLPR => VerifyLicensePermission("VICONLPR");
    public bool LicAllowIntegrationPartnerFR => VerifyLicensePermission("FACIALRECOGNITION");

    /// <summary>
    /// Returns the module's Value parsed as an int, or 0 when the module is absent, its Value is
    /// null, or its Value is not a number. For example, "16" gives 16 and "Enabled" gives 0.
    /// </summary>
    private int VerifyLicenseRange(string v) =>
        LicenseInfo?.Modules?.FirstOrDefault(m => m.Id.Equals(v)) is { Value: not null } license && int.TryParse(license.Value, out var value) ? value : 0;

    private bool VerifyLicensePermission(string v)
    {
        // A missing module, or one with a null Value, denies the permission.
        if ((LicenseInfo?.Modules?.FirstOrDefault(m => m.Id.Equals(v)) ?? null) is not { Value: not null } license) return false;

        // A failed parse leaves range at 0, so text values are decided only by the string checks
        // that follow.
        int.TryParse(license.Value, out var range);
        // "Enabled" (case-sensitive) or any positive number grants the permission. So "Enabled"
        // and "5" give true, while "Disabled", "0", "-1" and "enabled" all end as false.
        if (license.Value.Equals("Enabled") || range > 0) return true;

        if (license.Value.Equals("Disabled") || range == 0) return false;

        return false;
    }

    /// <summary>
    /// Computed from the current account on first read and cached until the account is next updated
    /// or cleared, so later changes to the account's roles are not reflected before then.
    /// </summary>
    public bool ApplyVmdcRestrictions => _isVmdcPermissionRestricted ?? (_isVmdcPermissionRestricted = !ValidateAllowedUser()).Value;
    /// <summary>
    /// Each of these checks passes only when a feature with that name, compared case-insensitively,
    /// has ReadWrite permission. Read-only features count as denied.
    /// </summary>
    public bool AllowMonitoring => VerifyFeaturePermission("Monitoring");
    public bool AllowDashboard => VerifyFeaturePermission("Dashboard");
    public bool AllowConfiguration => VerifyFeaturePermission("Configuration");
    public bool AllowUserManagement => VerifyFeaturePermission("UserManagement");
    public bool AllowOverrideMasking => VerifyFeaturePermission("OverrideMasking");
    public bool AllowMediaExport => VerifyFeaturePermission("MediaExport");
    public bool AllowSearch => VerifyFeaturePermission("Search");
    public bool AllowUserSettings => VerifyFeaturePermission("UserSettings");
    public bool AllowResourceGroupList => VerifyFeaturePermission("ResourceGroupList");
    public bool AllowResourceFlatList => VerifyFeaturePermission("ResourceFlatList");
    public bool AllowBookmark => VerifyFeaturePermission("Bookmark");
    public bool AllowCreateBookmark => VerifyFeaturePermission("CreateBookmark");
    public bool AllowEditAndDeleteBookmark => VerifyFeaturePermission("EditAndDeleteBookmark");
    public bool AllowEventQuery => VerifyFeaturePermission("EventQuery");
    public bool AllowSaveQuery => VerifyFeaturePermission("SaveQuery");
    public bool AllowEditAndDeleteEventQuery => VerifyFeaturePermission("EditAndDeleteEventQuery");
    public bool AllowQueryResultOnDoubleClick => VerifyFeaturePermission("QueryResultOnDoubleClick");
    public bool AllowAuditLogs => VerifyFeaturePermission("AuditLogs");
    public bool AllowCreatingSnapshot => VerifyFeaturePermission("CreatingSnapshot");
    public bool AllowNetworkDevices => VerifyFeaturePermission("NetworkDevices");
    public bool AllowResources => VerifyFeaturePermission("Resources");
    public bool AllowSystem => VerifyFeaturePermission("System");
    public bool AllowMaintenance => VerifyFeaturePermission("Maintenance");
    public bool AllowAlarmManagement => VerifyFeaturePermission("AlarmManagement");
    public bool AllowNotSync => VerifyFeaturePermission("NotSync");
    public bool AllowAccessList => VerifyFeaturePermission("AccessList");
    public bool AllowAdvanced => VerifyFeaturePermission("Advanced");
    public bool AllowPartnerResources => VerifyFeaturePermission("PartnerResources");
    public bool AllowDetachWindow => VerifyFeaturePermission("DetachWindow");    
    public bool AllowViewOverwrite => VerifyFeaturePermission("AllowViewOverwrite");    
    public bool AllowAlarmMonitorVmdc => VerifyFeaturePermission("AlarmMonitorVmdc");    
    public bool AllowVmdcControl => VerifyFeaturePermission("VmdcControl");    
    public bool AllowWiperAndWasher => VerifyFeaturePermission("WiperAndWasher");
    /// <summary>
    /// With the set {"1","3"}, monitor 3 passes and monitor 2 fails. With an empty set from ALL
    /// every id passes, and with null no id passes.
    /// </summary>
    public bool AllowControlledMonitors(int monitorId) => VerifyControlledFeature(monitorId);
    /// <summary>
    /// Both role checks here compare role ids case-sensitively with string.Equals, unlike IsAdmin.
    /// </summary>
    public bool AllowedAlarmHandleUser => ValidateAllowedUser();
    public bool AllowConfigResourceAccess => ValidateAdminSupervisorUser();
    public bool AllowTwoWayAudioResource => VerifyFeaturePermission("TwoWayAudio");
    public bool AllowDashboardApplicationServer => VerifyFeaturePermission("ApplicationServer");
    public bool AllowDashboardRecordingServers => VerifyFeaturePermission("RecordingServers");
    public bool AllowDashboardCameras => VerifyFeaturePermission("Cameras");
    public bool AllowDashboardInternetGateways => VerifyFeaturePermission("InternetGateways");
    public bool AllowDashboardCyberSecurity => VerifyFeaturePermission("CyberSecurity");
    public bool AllowDashboardActivityMapping => VerifyFeaturePermission("ActivityMapping");
    public bool AllowSnapshot => VerifyFeaturePermission("CreatingSnapshot");
    /// <summary>
    /// True for any non-null set, whether it is the empty ALL set or a specific list. False when no
    /// ReadWrite ControlledMonitors data was found or after logout.
    /// </summary>
    public bool AllowSendToAll => _allowedMonitors is not null;

    private bool ValidateAllowedUser() => _currentUserAccount?.AuthorizationRoleIds?.Any(v => AuthConstants.AllowedUserRoles.Any(a => string.Equals(a,v))) ?? default;
    private bool ValidateAdminSupervisorUser() => _currentUserAccount?.AuthorizationRoleIds?.Any(v => AuthConstants.AllowedSpecialRoles.Any(a=>string.Equals(a,v))) ?? default;
    private bool VerifyFeaturePermission(string feature) => _userPermissions?.Features?.Any(v => feature.EqualsIgnoreCase(v.FeatureName) && v.Permission is FeaturePermissionKind.ReadWrite) ?? default;
    private bool VerifyControlledFeature(int monitorId) => _allowedMonitors is not null && (!_allowedMonitors.Any() || _allowedMonitors.Contains(monitorId.ToString()));
    /// <summary>
    /// Matches on module Name rather than Id, and compares both the name and the value "Enabled"
    /// case-insensitively. Numeric values do not count as enabled here.
    /// </summary>
    private bool VerifyLicense(string target) => LicenseInfo?.Modules?.Any(v => target.EqualsIgnoreCase(v.Name) && "Enabled".EqualsIgnoreCase(v.Value)) ?? default;

    #endregion
}

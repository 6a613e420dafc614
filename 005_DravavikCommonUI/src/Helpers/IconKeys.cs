/*
 * String constants that name icon resources, where nameof makes each value the exact text of its
 * identifier, so AccessList holds "AccessList". A key that shares its name with a ResourceType
 * member, such as Map, reads the same as the string ResourceHelper.GetResourceKey builds from that
 * type with ToString().
 */
namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Keys of the icon resources; each key is its own name.
/// </summary>
public static class IconKeys
{
    /// <summary>
    /// Because each value comes from nameof, renaming a constant also changes its string, so any
    /// place that matches the old text stops finding the icon. Rename a key only together with
    /// every place that looks it up.
    /// </summary>
    public const string AccessList = nameof(AccessList);
    public const string ActivityMappingIcon = nameof(ActivityMappingIcon);
    public const string Alarm = nameof(Alarm);
    public const string AnalyticsSearch = nameof(AnalyticsSearch);
    public const string AppServerList = nameof(AppServerList);
    public const string AppServerRedundancy = nameof(AppServerRedundancy);
    public const string ApplicationServerIcon = nameof(ApplicationServerIcon);
    public const string AuditLogsSearch = nameof(AuditLogsSearch);
    public const string Authentication = nameof(Authentication);
    public const string AutoArchive = nameof(AutoArchive);
    public const string AutoLogin = nameof(AutoLogin);
    public const string Backup = nameof(Backup);
    public const string CamerasIcon = nameof(CamerasIcon);
    public const string Clock = nameof(Clock);
    public const string Config360 = nameof(Config360);
    public const string Credentials = nameof(Credentials);
    public const string CyberSecurityIcon = nameof(CyberSecurityIcon);
    public const string Dashboard = nameof(Dashboard);
    public const string DigitalInput = nameof(DigitalInput);
    public const string EventsAlarmSearch = nameof(EventsAlarmSearch);
    public const string EventsDatabaseSettings = nameof(EventsDatabaseSettings);
    public const string EventsFramework = nameof(EventsFramework);
    public const string EventsFrameworkSearch = nameof(EventsFrameworkSearch);
    /// <summary>
    /// Same text as ResourceType.ExternalEvent.ToString(), the type ResourceHelper gives to the
    /// tiles it builds for external event sources.
    /// </summary>
    public const string ExternalEvent = nameof(ExternalEvent);
    public const string Failed = nameof(Failed);
    public const string GroupsHierarchy = nameof(GroupsHierarchy);
    public const string Home = nameof(Home);
    /// <summary>
    /// HomeIcon and Home are separate keys with different strings, and neither one stands in for
    /// the other.
    /// </summary>
    public const string HomeIcon = nameof(HomeIcon);
    public const string InfoIcon = nameof(InfoIcon);
    public const string InternetGateway = nameof(InternetGateway);
    public const string InternetGatewaysIcon = nameof(InternetGatewaysIcon);
    public const string Keypad = nameof(Keypad);
    public const string Language = nameof(Language);
    public const string Licensing = nameof(Licensing);
    /// <summary>
    /// Same text as ResourceType.Map.ToString(), so a map resource's icon key from GetResourceKey
    /// equals this constant.
    /// </summary>
    public const string Map = nameof(Map);
    public const string Mask = nameof(Mask);
    public const string MonitorMap = nameof(MonitorMap);
    public const string MuseumSearch = nameof(MuseumSearch);
    public const string Networking = nameof(Networking);
    public const string NumericId = nameof(NumericId);
    public const string PTZCamera = nameof(PTZCamera);
    public const string RecordingServersIcon = nameof(RecordingServersIcon);
    public const string Recordings = nameof(Recordings);
    public const string RelayOutput = nameof(RelayOutput);
    public const string Restore = nameof(Restore);
    public const string Rules = nameof(Rules);
    public const string Schedules = nameof(Schedules);
    public const string Snapshot = nameof(Snapshot);
    public const string Success = nameof(Success);
    public const string ThumbnailSearch = nameof(ThumbnailSearch);
    public const string Tours = nameof(Tours);
    public const string ValnebexNetGateway = nameof(ValnebexNetGateway);
    public const string VideoChannels = nameof(VideoChannels);
    public const string VisualEye = nameof(VisualEye);
    public const string WebPages = nameof(WebPages);
}

/*
 * Builds each address from one private prefix by concatenating constant strings, so every member
 * is a compile-time constant. Most are paths relative to the server; the ones holding {0} or {1}
 * are format strings that must be filled in before use.
 */
namespace Dravavik.Common.Services;

/// <summary>
/// Relative addresses of the application server's API that the services call.
/// </summary>
public static class Template
{
    /// <summary>
    /// Every public address starts with this prefix, so changing it moves them all, e.g. Users
    /// becomes /AppServer/api/v1/users.
    /// </summary>
    private const string Api = "/AppServer/api/v1";

    public const string ExportMedia = Api + "/export-media";
    public const string StandAloneExportMedia = Api + "/export-media/standalone";
    public const string ExternalEventsApi = Api + "/external-events";
    public const string ActiveDirectoryUsers = Api + "/active-directory/users";

    /// <summary>
    /// {0} is the user name.
    /// </summary>
    public const string ActiveDirectoryUserAuthRoles = Api + "/active-directory/users/{0}/authorization-roles";
    public const string Users = Api + "/users";
    public const string AuditLogs = Api + "/audit-logs";
    public const string UserPermissions = Api + "/users/permissions";

    /// <summary>
    /// Full addresses that WebApiClient.GetUrl fills in: {0} is the server, {1} the login token.
    /// </summary>
    public const string MapFilesWithStaticUrl = "{0}" + Api + "/map-files";
    /// <summary>
    /// Takes both placeholders: with server s and token t it gives
    /// s/AppServer/api/v1/partner-files?t, with the token text as the whole query.
    /// </summary>
    public const string PartnerFilesWithStaticUrl = "{0}" + Api + "/partner-files?{1}";
    /// <summary>
    /// Plain relative paths again, with no placeholders, down to the end of the class.
    /// </summary>
    public const string SystemDefaultSettings = Api + "/system-default-settings";
    public const string TwoWayAudio = Api + "/two-way-audio";
    public const string ExtendedLicense = Api + "/licenses/extended";
    public const string Countries = Api + "/licenses/countries";
    public const string OfflineLicenceActivation = Api + "/licenses/offline-activation";
    public const string OnlineFreeLicenceActivation = Api + "/licenses/online-free-activation";
    public const string OnlineLicenceActivation = Api + "/licenses/online-activation";
    public const string GenerateFreeLimitedVersion = Api + "/licenses/free-limited-version";
    public const string GenerateRequestFile = Api + "/licenses/request-file";
}

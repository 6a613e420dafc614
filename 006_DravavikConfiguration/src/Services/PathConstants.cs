/*
 * Gives the System and User Management services second names for server paths kept in ConfigUrls,
 * so a path is changed in ConfigUrls and these names follow. ActiveDirectoryGroup is the only one
 * that is not a plain alias. Being const, every value is fixed at compile time in the code that
 * uses it.
 */
using Dravavik.Configuration.Constants;

namespace Dravavik.Configuration.Services;

/// <summary>
/// The server paths under the names the System and User Management services use; the paths
/// themselves stand in ConfigUrls.
/// </summary>
public static class PathConstants
{
    /// <summary>
    /// AccessViolation maps onto ConfigUrls.AccessList; the two names differ, so trace a call by
    /// either one.
    /// </summary>
    public const string AccessViolation = ConfigUrls.AccessList;
    public const string Archive = ConfigUrls.ArchiveUrl;
    public const string ArchiveReport = ConfigUrls.ArchiveReportUrl;
    public const string ArchiveTasksAction = ConfigUrls.ArchiveRunJobUrl;
    public const string GetEventDatabaseDetails = ConfigUrls.EventDatabaseDetails;
    public const string CheckExistingDbConnection = ConfigUrls.EventDatabaseCheckConnection;
    public const string ChnageDbUserCredentials = ConfigUrls.EventDatabaseChangeUserCreds;
    public const string CheckDatabaseRemoteConnection = ConfigUrls.EventDatabaseCheckRemoteConnection;
    public const string ChnageDatabase = ConfigUrls.EventChangeDatabase;
    public const string InternetGateway = ConfigUrls.InternetGateway;
    public const string GetAuthenticateService = ConfigUrls.AuthenticationServiceUrl;
    public const string GetRoles = ConfigUrls.AuthRoleUrl;
    public const string EmergencyAuth = ConfigUrls.EmergencyAuthenticationUrl;
    public const string ActiveDirectorySettings = ConfigUrls.ActiveDirectoryUrl;
    public const string TestActiveDirectory = ConfigUrls.ActiveDirectoryTestUrl;
    public const string ActiveDirectoryAccount = ConfigUrls.ADUsersUrl;

    /// <summary>
    /// Beside ADUsersUrl; ConfigUrls names no path for the directory's groups.
    /// </summary>
    public const string ActiveDirectoryGroup = "/AppServer/api/v1/authentication-services/active-directory/groups";
    /// <summary>
    /// UserAccount resolves to the same ConfigUrls.Users path as ApiConstants.UserEndpoint, so the
    /// user services and RulesService reach one endpoint.
    /// </summary>
    public const string UserAccount = ConfigUrls.Users;
    public const string UserGroup = ConfigUrls.UserGroupUrl;
    public const string ResetPassword = ConfigUrls.ResetUserPassUrl;
    public const string UnityFeatures = ConfigUrls.FeatureUrl;
}

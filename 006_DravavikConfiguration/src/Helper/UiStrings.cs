/*
 * Holds fixed English texts that callers pass into audit entries and status lines. Being const,
 * each value is copied into the calling code at compile time, so a changed text takes effect only
 * once its callers are rebuilt.
 */
namespace Dravavik.Configuration.Helper;

/// <summary>
/// Texts of the Configuration audit entries and status lines (AuthConfigVm and the system, user and maintenance sections).
/// </summary>
public static class UiStrings
{
    public const string ClickedTo = "Clicked to";
    public const string AuthChanged = "Authentication settings changed";
    public const string AdConnectionSuccessful = "Connection successful";
    public const string EmailServerChanged = "Email server settings changed";
    /// <summary>
    /// Success and failure texts come in pairs (TestEmailSent/TestEmailFailed,
    /// PasswordReset/PasswordNotReset, UpgradeStarted/UpgradeFailed,
    /// LogsCollected/LogCollectionFailed), so editing one text of a pair usually calls for a
    /// matching edit to the other.
    /// </summary>
    public const string TestEmailSent = "Test email sent";
    public const string TestEmailFailed = "Test email could not be sent";
    public const string RoleAdded = "Authorization role added";
    public const string RoleChanged = "Authorization role changed";
    public const string RoleDeleted = "Authorization role deleted";
    public const string UserAdded = "User added";
    public const string UserChanged = "User changed";
    public const string UserDeleted = "User deleted";
    public const string PasswordReset = "Password reset";
    public const string PasswordNotReset = "Password could not be reset";
    public const string UpgradeStarted = "Upgrade started";
    public const string UpgradeFailed = "Upgrade could not be started";
    public const string UploadComplete = "Upgrade file uploaded";
    public const string AdvancedLoggingChanged = "Advanced log mode changed";
    public const string LogsCollected = "Logs collected";
    public const string LogCollectionFailed = "Logs could not be collected";
}

namespace Dravavik.Configuration.Helper;

/// <summary>
/// Texts of the Configuration audit entries and status lines (AuthConfigVm).
/// </summary>
public static class UiStrings
{
    public const string ClickedTo = "Clicked to";
    public const string AuthChanged = "Authentication settings changed";
    public const string AdConnectionSuccessful = "Connection successful";
}

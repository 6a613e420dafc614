// Stand-in for CefSharp.Wpf's CefSettings (package not served here): the two settings 003's ShellWindow sets.
namespace CefSharp.Wpf
{
    public class CefSettings
    {
        public LogSeverity LogSeverity { get; set; } = LogSeverity.Default;

        public string CachePath { get; set; }
    }
}

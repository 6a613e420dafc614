// Stand-in for CefSharp's process-wide entry points (package not served here), written from 003's ShellWindow:
// it checks Cef.IsInitialized and calls Cef.Initialize once with CefSettings (LogSeverity, CachePath).
// A browser engine is a renderer that is not rebuilt here: initializing only records that it was done.
namespace CefSharp
{
    public enum LogSeverity
    {
        Default,
        Verbose,
        Info,
        Warning,
        Error,
        Fatal,
        Disable
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSharp.Wpf.CefSettings settings)
        {
            if (IsInitialized)
                return false;
            IsInitialized = true;
            return true;
        }
    }
}

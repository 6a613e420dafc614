// Stand-in for CefSharp.JavascriptBinding's settings (package not served here): 005's MapControl sets
// LegacyBindingEnabled on the browser's JavascriptObjectRepository.Settings.
namespace CefSharp.JavascriptBinding
{
    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }
}

// Stand-in for CefSharp's browser-side types (package not served here), written from 005's MapControl: the
// life-span handler it hands to the browser, the FrameLoadEnd / JavascriptMessageReceived event arguments it
// reads (Frame.IsMain, Message), and the script object repository (Settings, Register with
// BindingOptions.DefaultBinder, UnRegisterAll) that keeps the objects registered for page script.
using CefSharp.JavascriptBinding;

namespace CefSharp
{
    /// <summary>Decides the popups and closing of a browser; the stand-in browser opens no popups.</summary>
    public interface ILifeSpanHandler
    {
    }

    /// <summary>The default handler: the browser keeps its default popup behaviour.</summary>
    public class LifeSpanHandler : ILifeSpanHandler
    {
    }

    public interface IFrame
    {
        bool IsMain { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; }
    }

    public class JavascriptMessageReceivedEventArgs : EventArgs
    {
        public JavascriptMessageReceivedEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public interface IJavascriptObjectRepository
    {
        JavascriptBindingSettings Settings { get; }

        void Register(string name, object objectToBind, BindingOptions options);

        void UnRegisterAll();
    }

    internal class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        public void Register(string name, object objectToBind, BindingOptions options)
        {
            if (_objects.ContainsKey(name))
                throw new ArgumentException($"An object is already registered under the name {name}.", nameof(name));
            _objects.Add(name, objectToBind);
        }

        public void UnRegisterAll()
        {
            _objects.Clear();
        }
    }
}

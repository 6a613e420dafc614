// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (package not served here), written from 005's MapControl:
// it creates the browser, adds it to a panel, sets LifeSpanHandler, registers its DataContext in
// JavascriptObjectRepository, waits for IsBrowserInitializedChanged, then calls Load(url) and ExecuteScriptAsync,
// listens to FrameLoadEnd / JavascriptMessageReceived and disposes it.
// A browser is a renderer: this plain control shows no page and runs no script. It counts as initialized once it
// is loaded into the visual tree, so the caller's start-up path runs; no frame ever loads and no page sends a message.
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IDisposable
    {
        public static readonly DependencyProperty IsBrowserInitializedProperty = DependencyProperty.Register(
            nameof(IsBrowserInitialized), typeof(bool), typeof(ChromiumWebBrowser),
            new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        public ChromiumWebBrowser()
        {
            Loaded += (s, e) =>
            {
                if (!IsDisposed)
                    SetValue(IsBrowserInitializedProperty, true);
            };
        }

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;

        public bool IsBrowserInitialized => (bool)GetValue(IsBrowserInitializedProperty);

        public bool IsDisposed { get; private set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        /// <summary>No page renders behind this control: the url is dropped.</summary>
        public void Load(string url)
        {
        }

        /// <summary>No script engine stands behind this control: the script is dropped.</summary>
        public void ExecuteScriptAsync(string script)
        {
        }

        /// <summary>No script engine stands behind this control: the call is dropped.</summary>
        public void ExecuteScriptAsync(string methodName, params object[] args)
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

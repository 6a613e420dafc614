using System;
using System.Linq;
using System.Windows.Controls;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Common.UI.Controls.FloatingView;

/// <summary>
/// The root grid of a view that shows floating windows: it carries the view's floating-view
/// context, and disposing it disposes the disposable elements it holds (a floating view container,
/// players) when the view's window closes.
/// </summary>
public class FVContextGrid : Grid, IFVContextInterceptor, IDisposable
{
    public string Context { get; set; }

    public void Dispose()
    {
        foreach (var child in Children.OfType<IDisposable>().ToList())
        {
            child.Dispose();
        }
    }
}

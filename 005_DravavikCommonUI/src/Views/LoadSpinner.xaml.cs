/*
 * Code-behind for a spinner control that exposes a background brush, transparent by default, and a
 * progress message as bindable properties. The constructor looks up the "spinning" storyboard in
 * resources and starts it. From then on, visibility drives it: it is begun and resumed when the
 * control becomes visible and stopped when hidden. If the storyboard is not found, visibility
 * changes do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dravavik.Common.UI.Views;

/// <summary>
/// Interaction logic for LoadSpinner.xaml
/// </summary>
public partial class LoadSpinner : UserControl
{
    private Storyboard? _sb;
    public readonly static DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(SolidColorBrush), typeof(LoadSpinner), new PropertyMetadata(Brushes.Transparent));
    public readonly static DependencyProperty ProgressMessageProperty = DependencyProperty.Register("ProgressMessage", typeof(string), typeof(LoadSpinner), null);
    public LoadSpinner()
    {
        InitializeComponent();
        StartStoryBoard();
        IsVisibleChanged += LoadSpinner_IsVisibleChanged;
    }
    public SolidColorBrush BackgroundBrush
    {
        get { return (SolidColorBrush)GetValue(BackgroundBrushProperty); }
        set { SetValue(BackgroundBrushProperty, value); }
    }
    public string ProgressMessage
    {
        get { return (string)GetValue(ProgressMessageProperty); }
        set { SetValue(ProgressMessageProperty, value); }
    }
    private void LoadSpinner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_sb == null)
            return;
        // Begin restarts the animation from its start, and Resume continues it if it is paused.
        if (e.NewValue != null && (bool)e.NewValue)
        {
            _sb.Begin();
            _sb.Resume();
        }
        else
        {
            _sb.Stop();
        }
    }
    private void StartStoryBoard()
    {
        // Any failure in looking up or starting the storyboard is swallowed, so the control still
        // constructs, just without animation.
        try
        {
            _sb = (Storyboard)TryFindResource("spinning");
            if (_sb != null)
                _sb.Begin();
        }
        catch { }
    }
}

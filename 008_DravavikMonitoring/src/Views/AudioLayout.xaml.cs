/*
 * Audio drop strip. Its drag handlers are attached on Loaded and removed on Unloaded, so each load
 * adds exactly one set. DragEnter tags a DraggableResource payload as audio and shows the preview,
 * while DragLeave and PreviewDrop hide it. Drop hands the resource to the bound AddAudioCommand.
 * IsDragUnderAudioGrid and ShowPreview are public so the surrounding grid container can read and
 * drive the same preview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Monitoring.Views;
public partial class AudioLayout : UserControl
{
    /// <summary>
    /// Bound by the host; Drop runs it only when CanExecute accepts the dropped DraggableResource.
    /// </summary>
    public static readonly DependencyProperty AddAudioCommandProperty = DependencyProperty.Register(nameof(AddAudioCommand), typeof(ICommand),
    typeof(AudioLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register(nameof(ShowPreview), typeof(bool),
        typeof(AudioLayout), new PropertyMetadata(false));

    public AudioLayout()
    {
        InitializeComponent();
        Loaded += AudioLayout_Loaded;
        Unloaded += AudioLayout_Unloaded;
    }

    private void AudioLayout_PreviewDrop(object sender, DragEventArgs e)
    {
        // PreviewDrop tunnels before Drop, so the preview is gone whether or not the command
        // accepts the resource.
        ShowPreview = false;
    }

    private void AudioLayout_Unloaded(object sender, RoutedEventArgs e)
    {
        this.DragEnter -= AudioLayout_DragEnter;
        this.DragLeave -= AudioLayout_DragLeave;
        this.PreviewDrop -= AudioLayout_PreviewDrop;
        this.Drop -= AudioLayout_Drop;
    }

    private void AudioLayout_Loaded(object sender, RoutedEventArgs e)
    {
        this.DragEnter += AudioLayout_DragEnter;
        this.DragLeave += AudioLayout_DragLeave;
        this.PreviewDrop += AudioLayout_PreviewDrop;
        this.Drop += AudioLayout_Drop;
    }

    /// <summary>
    /// A drop that reaches the strip (beside its cells, or refused by one) stays with it: the
    /// strip's command takes what it accepts, the rest is refused, and the container never sees it.
    /// </summary>
    private void AudioLayout_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(typeof(DraggableResource)) is DraggableResource draggableResource
            && AddAudioCommand is ICommand command && command.CanExecute(draggableResource))
        {
            command.Execute(draggableResource);
        }
        e.Handled = true;
    }
    private void AudioLayout_DragLeave(object sender, DragEventArgs e)
    {
        IsDragUnderAudioGrid = false;
        ShowPreview = false;
        e.Handled = true;
    }
    /// <summary>
    /// Set true on DragEnter and false on DragLeave; the grid container checks it after its delayed
    /// DragLeave, so the preview stays while the cursor is over this strip.
    /// </summary>
    public bool IsDragUnderAudioGrid { get; private set; }
    private void AudioLayout_DragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(DraggableResource)))
        {
            if (e.Data.GetData(typeof(DraggableResource)) is DraggableResource draggableResource)
            {
                // The "Audio" tag keeps the container's PreviewDrop from running its own audio
                // command, which it does only when MetaInfo is null.
                draggableResource.MetaInfo = "Audio";
                ShowPreview = true;
                IsDragUnderAudioGrid = true;
                e.Handled = true;
            }
        }
    }
    public ICommand AddAudioCommand
    {
        get => (ICommand)GetValue(AddAudioCommandProperty);
        set => SetValue(AddAudioCommandProperty, value);
    }
    public bool ShowPreview
    {
        get => (bool)GetValue(ShowPreviewProperty);
        set => SetValue(ShowPreviewProperty, value);
    }
}

/*
 * A WPF user control that holds one ContentPresenter "player" in playerHolder and lets the user
 * drag one container onto another to exchange their players. The preview mouse handlers record
 * where the left button went down and start a drag whose data is the container itself. The
 * target's DragEnter and Drop handlers, attached only while the control is loaded, either reject
 * the drag, pass a DraggableResource to Command, or move the players between the two containers
 * and run SwapCommand with the source's DataContext. The static
 * GenericConstants.IsDropOperationHandled flag is shared by all containers: it is cleared when a
 * drag starts and set on mouse up, and while it is set Drop does nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.Views;

public partial class ConfigResourceContainer : UserControl
{
    #region --Property Definitions--
    public static readonly DependencyProperty SwapCommandProperty =
        DependencyProperty.Register("SwapCommand", typeof(ICommand), typeof(ConfigResourceContainer), new PropertyMetadata(null));

    public ICommand SwapCommand
    {
        get => (ICommand)GetValue(SwapCommandProperty);
        set => SetValue(SwapCommandProperty, value);
    }

    public static readonly DependencyProperty RaiseLayoutLoadedProperty =
      DependencyProperty.Register("RaiseLayoutLoaded", typeof(bool), typeof(ConfigResourceContainer), new PropertyMetadata(false));

    public bool RaiseLayoutLoaded
    {
        get { return (bool)GetValue(RaiseLayoutLoadedProperty); }
        set { SetValue(RaiseLayoutLoadedProperty, value); }
    }

    /// <summary>
    /// Bubbles from this container, and is raised only when RaiseLayoutLoaded is true at load time.
    /// </summary>
    public static RoutedEvent LayoutLoadedEvent =
      EventManager.RegisterRoutedEvent("LayoutLoaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfigResourceContainer));
    public event RoutedEventHandler LayoutLoaded
    {
        add => AddHandler(LayoutLoadedEvent, value);
        remove => RemoveHandler(LayoutLoadedEvent, value);
    }

    public static readonly DependencyProperty DisposeCommandProperty =
    DependencyProperty.Register("DisposeCommand", typeof(ICommand), typeof(ConfigResourceContainer), new PropertyMetadata(null));

    public ICommand DisposeCommand
    {
        get => (ICommand)GetValue(DisposeCommandProperty);
        set => SetValue(DisposeCommandProperty, value);
    }

    /// <summary>
    /// When true, DragEnter sets the effect to None and marks the event handled, so no drop is
    /// offered.
    /// </summary>
    public static readonly DependencyProperty BlockResourceMoveProperty =
        DependencyProperty.Register("BlockResourceMove", typeof(bool), typeof(ConfigResourceContainer));
    public bool BlockResourceMove
    {
        get => (bool)GetValue(BlockResourceMoveProperty);
        set => SetValue(BlockResourceMoveProperty, value);
    }

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(ConfigResourceContainer), new PropertyMetadata(null));

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    /// <summary>
    /// Mirrors the player's Content. It is set when playerHolder's DataContext changes and cleared
    /// by RemovePlayer and Dispose.
    /// </summary>
    public object DataContent { get; set; }
    #endregion

    public ConfigResourceContainer()
    {
        InitializeComponent();
        Windows11Palette.LoadPreset(Windows11Palette.ColorVariation.Dark);
        playerHolder.DataContextChanged += PlayerHolder_DataContextChanged;
        Loaded += ConfigResourceContainer_Loaded;
        Unloaded += ConfigResourceContainer_Unloaded;
    }

    private void ConfigResourceContainer_Unloaded(object sender, RoutedEventArgs e)
    {
        // Detaching here and reattaching in Loaded keeps exactly one subscription per handler when
        // the control is unloaded and reloaded.
        Drop -= ConfigResourceContainer_Drop;
        DragEnter -= ConfigResourceContainer_DragEnter;
    }

    private void ConfigResourceContainer_Loaded(object sender, RoutedEventArgs e)
    {
        Drop += ConfigResourceContainer_Drop;
        DragEnter += ConfigResourceContainer_DragEnter;
        if (RaiseLayoutLoaded)
        {
            // need to raise the event after the layouts loaded, therefore using BeginInvoke
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(() =>
                { 
                    var eventArg = new RoutedEventArgs(LayoutLoadedEvent);
                    RaiseEvent(eventArg);
                }));
        }
    }

    private void ConfigResourceContainer_DragEnter(object sender, DragEventArgs e)
    {
        if (BlockResourceMove)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }
        // A rejected swap sets the effect to None but leaves the event unhandled so it keeps
        // bubbling; only a drag onto itself is also marked handled.
        if (e.Data.GetDataPresent(typeof(ConfigResourceContainer)))
        {
            var data = e.Data.GetData(typeof(ConfigResourceContainer)) as ConfigResourceContainer;
            if (data == null || SwapCommand == null || !SwapCommand.CanExecute(data.DataContext))
            {
                e.Effects = DragDropEffects.None;
            }
            if (data == this)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            return;
        }
    }

    private void ConfigResourceContainer_Drop(object sender, DragEventArgs e)
    {
        // The flag is set by a mouse-up, so a drop arriving after the button was released is
        // swallowed here.
        if (GenericConstants.IsDropOperationHandled)
        {
            e.Handled = true;
            return;
        }
        // MetaInfo is set to this container's DataContext whether or not Command ran.
        var resource = e.Data.GetData(typeof(DraggableResource)) as DraggableResource;
        if (resource != null)
        {
            if (Command != null && Command.CanExecute(resource))
            {
                Command.Execute(resource);
                e.Handled = true;
            }
            resource.MetaInfo = (sender as Control)?.DataContext;
            return;
        }

        if (e.Data.GetDataPresent(typeof(ConfigResourceContainer)))
        {
            var replacer = e.Data.GetData(typeof(ConfigResourceContainer)) as ConfigResourceContainer;
            if (replacer == this)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            if (replacer != null && SwapCommand != null && SwapCommand.CanExecute(replacer.DataContext))
            {
                // Both players leave their holders before either is re-added, because a WPF
                // element can have only one visual parent and adding it while it is still parented
                // throws.
                var replacerPlayer = replacer.RemovePlayer();
                var myPlayer = RemovePlayer();
                replacer.AddPlayer(myPlayer);
                AddPlayer(replacerPlayer);
                // The command runs only after the visuals are already exchanged, with the source
                // container's DataContext.
                SwapCommand.Execute(replacer.DataContext);
                e.Handled = true;
            }
            // for RunTime we can't change player 
            else if (replacer != null && SwapCommand == null)
            {
                // SetData stores the empty resource under its own type, so any handler that later
                // reads a DraggableResource from this data finds one.
                e.Data.SetData(new DraggableResource());
            }
        }
    }

    #region player logic
    /// <summary>
    /// Copies the new DataContext into the first child presenter unless the hash codes match. For
    /// example, the same object again, or null replacing null, gives equal values and leaves
    /// Content alone.
    /// </summary>
    private void PlayerHolder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var player = playerHolder.Children.Count > 0
            ? playerHolder.Children[0] as ContentPresenter
            : null;
        var newContent = e.NewValue;
        if (player != null && player.Content?.GetHashCode() != newContent?.GetHashCode())
        {
            player.Content = DataContent = newContent;
        }
    }

    /// <summary>
    /// A null argument keeps the current player; otherwise any existing child is replaced.
    /// </summary>
    public void AddPlayer(ContentPresenter playerControl)
    {
        if (playerControl == null)
        {
            return;
        }
        // remove added video player
        playerHolder.Children.Clear();
        // add new video player that was removed from other container
        playerHolder.Children.Add(playerControl);
    }

    /// <summary>
    /// Returns null when the holder is empty or its first child is not a ContentPresenter; the
    /// holder is cleared in either case.
    /// </summary>
    public ContentPresenter RemovePlayer()
    {
        // keep player
        var player = playerHolder.Children.Count > 0
            ? playerHolder.Children[0] as ContentPresenter
            : null;
        // remove playerControl from visual tree
        playerHolder.Children.Clear();
        DataContent = null;
        return player;
    }

    /// <summary>
    /// Clears the player's content and puts a fresh empty presenter in its place, so the holder
    /// still has a child for later swaps. With no player, only DataContent is cleared.
    /// </summary>
    public void Dispose()
    {
        // keep player
        var player = playerHolder.Children.Count > 0
            ? playerHolder.Children[0] as ContentPresenter
            : null;
        if (player != null)
        {
            player.Content = null;
            player.DataContext = null;
            playerHolder.Children.Clear();
            playerHolder.Children.Add(new ContentPresenter());
        }

        DataContent = null;
    }
    #endregion

    #region device drag logic

    /// <summary>
    /// Element that received the left-button press. It is cleared once a drag starts or the button
    /// is released, so one press starts at most one drag.
    /// </summary>
    private object _sender;
    private Point _startPoint;

    private void ConfigResourceContainer_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _sender = sender;
        _startPoint = e.GetPosition(null);
    }

    private void ConfigResourceContainer_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        var mousePos = e.GetPosition(null);
        var diff = _startPoint - mousePos;
        // For example, if the horizontal threshold is 4 and the pointer has moved 5 pixels left
        // with the button held, this is true.
        var dragMoved = e.LeftButton == MouseButtonState.Pressed
            && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance);

        // check if start drag manually from OnMouseMove
        var isDragStartedFromEvent = e.Timestamp == -1;
        // Presses inside a PresetsControl, or on an element marked by SkipDragBehavior, never
        // start a container drag.
        var source = e.OriginalSource as UIElement;
        var skipDrag = source != null && TreeHelper.FindParent<PresetsControl>(source) != null;
        var skip = SkipDragBehavior.GetSkipDrag((e.OriginalSource as FrameworkElement));
        if (_sender == sender && (dragMoved || isDragStartedFromEvent) && !skipDrag && !skip)
        {
            _sender = null;
            // Keyed by the control's runtime type, which matches the
            // typeof(ConfigResourceContainer) lookups in DragEnter and Drop.
            var dragData = new DataObject(GetType(), this);
            // Deferred through the dispatcher so the drag begins after this mouse handler returns.
            // DoDragDrop blocks until the drop ends, and any exception it throws is swallowed.
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Cleared so that Drop on the target actually processes this drag.
                    GenericConstants.IsDropOperationHandled = false;
                    DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    private void ConfigResourceContainer_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        _sender = null;
        // Marks any later drop as already handled until the next drag start clears the flag.
        GenericConstants.IsDropOperationHandled = true;
    }
    #endregion
}

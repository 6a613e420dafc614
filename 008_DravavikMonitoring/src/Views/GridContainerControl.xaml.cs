/*
 * Hosts a grid of ResourceView players plus an audio strip, and keeps running players alive across
 * layout changes. When the grid's DataContext changes, the current views are snapshotted along
 * with the selected index. UserControl_LayoutLoaded then tags the new views by position and moves
 * each old player into the view with the same tag. Old views with no match are disposed, and each
 * new view is rebound to its slot. Drag handlers drive the strip's preview and route
 * DraggableResource drops to the strip's AddAudioCommand or to Command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Monitoring.Behaviors;

namespace Dravavik.Monitoring.Views;
public partial class GridContainerControl : UserControl
{
    public object CommandParameter
    {
        get => GetValue(ButtonBase.CommandParameterProperty);
        set => SetValue(ButtonBase.CommandParameterProperty, value);
    }

    /// <summary>
    /// Command, DraggableResource and CommandParameter reuse existing dependency properties, added
    /// as owner in the static constructor, rather than registering new ones.
    /// </summary>
    public ICommand Command { get => (ICommand)GetValue(ResourceView.CommandProperty); set => SetValue(ResourceView.CommandProperty, value); }

    public ICommand SelectCommand
    {
        get => (ICommand)GetValue(SelectCommandProperty);
        set => SetValue(SelectCommandProperty, value);
    }

    public bool IsVmdcContainer
    {
        get => (bool)GetValue(IsVmdcContainerProperty);
        set => SetValue(IsVmdcContainerProperty, value);
    }

    public DraggableResource DraggableResource { get => (DraggableResource)GetValue(GridLayoutButton.DraggableResourceProperty); set => SetValue(GridLayoutButton.DraggableResourceProperty, value); }

    public static readonly DependencyProperty SelectCommandProperty =
       DependencyProperty.Register("SelectCommand",
           typeof(ICommand),
           typeof(GridContainerControl),
           new PropertyMetadata(null)
       );
    public static readonly DependencyProperty IsVmdcContainerProperty =
        DependencyProperty.Register(nameof(IsVmdcContainer), typeof(bool), typeof(GridContainerControl));

    private static readonly ISystemLogger _logger;

    /// <summary>
    /// Views present when the data context changed, filtered by IsVmdcContainer; consumed and
    /// cleared by the Render-priority pass in UserControl_LayoutLoaded.
    /// </summary>
    private List<ResourceView>? _previousPlayers;
    private readonly IPlayerService _playerService;
    /// <summary>
    /// Copied from VmdcBehavior.InVmdcScopeProperty on Loaded and stamped onto each dropped
    /// MonitoringResource.
    /// </summary>
    private bool _inVmdcScope;

    static GridContainerControl()
    {
        ResourceView.CommandProperty.AddOwner(typeof(GridContainerControl));
        GridLayoutButton.DraggableResourceProperty.AddOwner(typeof(GridContainerControl));

        ButtonBase.CommandParameterProperty.AddOwner(typeof(GridContainerControl));
        _logger = ContainerLocator.Container.Resolve<ILoggerFactory>().GetSystemLogger(Dravavik.Common.Modules.MonitoringModule);
    }

    /// <summary>
    /// Index of the last view found selected; after a relayout, the new view at that index gets
    /// keyboard focus. The starting value of -1 matches no index.
    /// </summary>
    int s = -1;

    public GridContainerControl()
    {
        InitializeComponent();
        Loaded += GridContainerControl_Loaded;
        Unloaded += GridContainerControl_Unloaded;
        _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
    }

    public bool PreDispose
    {
        get => (bool)GetValue(PreDisposeProperty);
        set => SetValue(PreDisposeProperty, value);
    }

    public static readonly DependencyProperty PreDisposeProperty =
        DependencyProperty.Register("PreDispose",
            typeof(bool),
            typeof(GridContainerControl),
            new PropertyMetadata(false,
                (o, e) => { bool.Parse(e.NewValue.ToString()); }
            )
        );
    /// <summary>
    /// True between an accepted DragEnter and the next DragLeave or PreviewDrop; the delayed
    /// DragLeave reads it to detect re-entry.
    /// </summary>
    private bool _isDragEntered = false;
    private void GridContainerControl_Loaded(object sender, RoutedEventArgs e)
    {
        grid.DataContextChanged += GridContainerControl_DataContextChanged;
        // DataContextChanged does not fire for a context already set before Loaded, so the
        // handler, which ignores its arguments, is run once by hand.
        if (grid.DataContext is not null)
            GridContainerControl_DataContextChanged(null, default);
        DragEnter += GridContainerControl_DragEnter;
        DragLeave += GridContainerControl_DragLeave;
        PreviewDrop += GridContainerControl_PreviewDrop;
        Drop += GridContainerControl_Drop;
        _inVmdcScope = (bool)GetValue(VmdcBehavior.InVmdcScopeProperty);
    }

    private void GridContainerControl_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(DraggableResource)))
        {
            var draggableResource = e.Data.GetData(typeof(DraggableResource)) as DraggableResource;
            // The resource is published on the DraggableResource property before Command runs with
            // CommandParameter, so anything bound to it sees the new value first.
            DraggableResource = draggableResource;
            Command?.Execute(CommandParameter);
        }
    }

    private void GridContainerControl_Unloaded(object sender, RoutedEventArgs e)
    {
        grid.DataContextChanged -= GridContainerControl_DataContextChanged;
        DragEnter -= GridContainerControl_DragEnter;
        DragLeave -= GridContainerControl_DragLeave;
        PreviewDrop -= GridContainerControl_PreviewDrop;
        Drop -= GridContainerControl_Drop;
    }

    private void GridContainerControl_PreviewDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(DraggableResource)))
        {
            if ((e.Data.GetData(typeof(DraggableResource)) as DraggableResource) is DraggableResource draggableResource)
            {
                if (draggableResource.MonitoringResource is not null)
                {
                    // Applies the VMDC scope captured on Loaded before any command sees the
                    // resource.
                    draggableResource.MonitoringResource.IsVmdcResource = _inVmdcScope;
                }
                // Null means DragEnter found the strip's command willing. An "Audio" tag leaves
                // the drop to the strip itself, and any other value skips the command.
                if (draggableResource.MetaInfo is null)
                {
                    if (audioLayout?.AddAudioCommand is ICommand command
                            && command.CanExecute(draggableResource))
                    {
                        command.Execute(draggableResource);
                        // PreviewDrop and Drop share one event args object, so marking it handled
                        // keeps the normal Drop handlers from running.
                        e.Handled = true;
                    }
                }

                if (_isDragEntered)
                {
                    _isDragEntered = false;
                    audioLayout.ShowPreview = false;
                }
            }
        }
    }

    private async void GridContainerControl_DragLeave(object sender, DragEventArgs e)
    {
        // An exception escaping an async void handler is raised on the dispatcher, so the try
        // covers the delayed part.
        try
        {
            _isDragEntered = false;
            if (e.Data.GetDataPresent(typeof(DraggableResource)))
            {
                // Waits 200 ms so that a DragEnter arriving meanwhile (setting _isDragEntered), or
                // the strip's own DragEnter (setting IsDragUnderAudioGrid), can keep the preview
                // visible.
                await Task.Delay(200);
                if (!_isDragEntered && !audioLayout.IsDragUnderAudioGrid)
                {
                    audioLayout.ShowPreview = false;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void GridContainerControl_DragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(DraggableResource)))
        {
            var draggableResource = e.Data.GetData(typeof(DraggableResource)) as DraggableResource;
            if (draggableResource is not null)
            {
                // Gives an untagged resource the "Preview" tag while CanExecute is asked; an
                // existing tag is kept.
                draggableResource.MetaInfo ??= "Preview";
            }
            if (audioLayout?.AddAudioCommand is ICommand command
                && command.CanExecute(draggableResource))
            {
                if (draggableResource is not null)
                {
                    // Cleared after acceptance so PreviewDrop recognises the drop as one for
                    // AddAudioCommand.
                    draggableResource.MetaInfo = null;
                }

                _isDragEntered = true;
                audioLayout.ShowPreview = true;
                return;
            }
        }
        // Reached when there is no DraggableResource or the command refuses it; the cursor then
        // shows that no drop is allowed.
        e.Effects = DragDropEffects.None;
    }

    private void GridContainerControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Snapshot of the views present when the context changes; only views whose IsVmdcContainer
        // matches this control's are kept.
        _previousPlayers = first.FindVisualChildren<ResourceView>().Where(v => v.IsVmdcContainer == IsVmdcContainer).ToList();
        for (int i = 0; i < _previousPlayers.Count; i++)
        {
            if (_previousPlayers[i].IsSelected)
                s = i;
        }
        if (DataContent != grid.DataContext)
        {
            DataContent = grid.DataContext;
            UserControl_LayoutLoaded(null, null);
        }
        // Posted at Background priority so it runs after pending layout and render work: the
        // nearest IFloatingViewContainer ancestor is sent FloatingViewCommand.
        Dispatcher.BeginInvoke(new System.Action(() =>
        {
            var parentContainer = TreeHelper.VisualUpwardSearch<IFloatingViewContainer>(this, true);
            GlobalRoutedCommands.FloatingViewCommand.Execute(null, parentContainer as IInputElement);
        }), DispatcherPriority.Background);
    }

    public static readonly DependencyProperty DataContentProperty =
        DependencyProperty.Register("DataContent",
            typeof(object),
            typeof(GridContainerControl),
            new PropertyMetadata(null));

    public object DataContent { get => GetValue(DataContentProperty); set => SetValue(DataContentProperty, value); }

    private void UserControl_LayoutLoaded(object sender, RoutedEventArgs? e)
    {
        e?.Handled = true;
        // Nothing is moved while the layout is in preview mode.
        if (!LayoutBehavior.GetPreview(first))
        {
            var currentPlayers = first.FindVisualChildren<ResourceView>()
                .Where(v => v.IsVmdcContainer == IsVmdcContainer)
                .ToList();
            // Returns when there are no views, or when the count is unchanged and the first view
            // is already tagged, treating them as views handled before.
            if (currentPlayers.Count == 0 || _previousPlayers is not null && _previousPlayers.Count == currentPlayers.Count && currentPlayers.First().Tag is not null)
                return;

            // Tags are positions: view i gets Tag i, and old views keep the tag from an earlier
            // pass.
            for (var i = 0; i < currentPlayers.Count; i++)
                currentPlayers[i].Tag = i;

            Dispatcher.BeginInvoke(DispatcherPriority.Render, (System.Action) delegate
            {
                // Example: old views tagged 0 to 3 and a new layout tagged 0 and 1. Players 0 and
                // 1 move, views 2 and 3 are disposed, and all four old views lose their
                // DataContext.
                _previousPlayers.ForEach(v =>
                {
                    // get player by item tag
                    var currentPlayer = currentPlayers.FirstOrDefault(a => a.Tag.Equals(v.Tag));

                    if (currentPlayer is not null)
                    {
                        // swap player and reset dataContext
                        var player = v.RemovePlayer();
                        currentPlayer.AddPlayer(player);
                    }
                    else
                    {
                        // The player was never consumed, meaning there is more loaded players than available views.
                        v.DisposeCommand?.Execute(null);
                        v.Dispose();
                    }
                    v.DataContext = null;
                });
                _previousPlayers.Clear();
                var indexConveter = (FindResource("gridIndexer") as IValueConverter);

                for (var i = 0; i < currentPlayers.Count; i++)
                {
                    var currentPlayer = currentPlayers[i];
                    // A path-less binding on DataContext takes the inherited data context and
                    // passes it through gridIndexer with parameter i.
                    var bind = new Binding()
                    {
                        Converter = indexConveter,
                        ConverterParameter = i
                    };
                    currentPlayer.SetBinding(DataContextProperty, bind);
                    // set focus on player
                    if (i == s)
                    {
                        // Posted at Background priority so it runs after the rebinding, focusing
                        // the border of the view at the remembered index.
                        Application.Current?.Dispatcher?.BeginInvoke(new System.Action(() => Keyboard.Focus(currentPlayer.GetBorder())), DispatcherPriority.Background);
                    }
                }
            });
        }
    }

    private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        if (e.Parameter != null)
        {
            if (bool.TryParse(e.Parameter.ToString(), out var result))
            {
                if (result)
                {
                    // True hides the audio strip and lets the grid span both rows; false restores
                    // one row and shows the strip.
                    grid.SetValue(Grid.RowSpanProperty, 2);
                    audioLayout.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid.SetValue(Grid.RowSpanProperty, 1);
                    audioLayout.Visibility = Visibility.Visible;
                }
                // The tour button receives the inverse as a string: true sends "False" and false
                // sends "True".
                PauseTourBtn.Command?.Execute(result ? bool.FalseString : bool.TrueString);
            }
        }
    }
    private void containerParent_Click(object sender, RoutedEventArgs e)
    {
        SelectCommand?.Execute(e.OriginalSource);
    }

    protected override AutomationPeer? OnCreateAutomationPeer()
    {
        // Outside QA mode no automation peer is created, so the control is not exposed to UI
        // automation.
        if (!AppConfigService.QAModeEnabled)
            return null;

        return base.OnCreateAutomationPeer();

    }
}

/*
 * Hosts one player in a grid cell and lets the user rearrange and resize cells with the mouse. The
 * player is a single ContentPresenter kept in playerHolder. Dragging one view onto another swaps
 * their presenters and runs SwapCommand. Dropped text is turned into a DraggableResource and
 * passed to Command. A double-click, a player click or a ToggleLayout change toggles the parent
 * Grid between showing only this cell and equal star sizes for all cells. Content and resize
 * requests that arrive before Loaded are stored in _handleLoading and _evaluateCellResize and
 * replayed there. The static GenericConstants.IsDropOperationHandled flag is shared by every view
 * during a drag.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Controls.PlayerControl;
using Dravavik.Common.UI.Helpers;
using Dravavik.Monitoring.Behaviors;
using Dravavik.Monitoring.Module.Commands;

namespace Dravavik.Monitoring.Views
{
    /// <summary>
    /// Interaction logic for ResourceView.xaml
    /// </summary>
    public partial class ResourceView : UserControl, IDetachableView, IInjectableView
    {
        #region DependencyProperty Registration

        /// <summary>
        /// When true, DragEnter refuses every drag and Drop ignores the drop. Double-click resizing
        /// is skipped, and non-None ToggleLayout changes are ignored once the view is loaded.
        /// </summary>
        public static readonly DependencyProperty BlockResourceMoveProperty =
            DependencyProperty.Register("BlockResourceMove", typeof(bool), typeof(ResourceView));

        /// <summary>
        /// Executed on drop with the DraggableResource, but only when CanExecute accepts that
        /// resource.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
                DependencyProperty.Register("Command", typeof(ICommand), typeof(ResourceView),
                    new PropertyMetadata(null));

        /// <summary>
        /// Runs when another ResourceView is dropped here, with the dragged view's DataContext as
        /// its parameter. The two views' presenters are exchanged before it executes.
        /// </summary>
        public static readonly DependencyProperty SwapCommandProperty =
            DependencyProperty.Register("SwapCommand", typeof(ICommand), typeof(ResourceView),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DisposeCommandProperty =
            DependencyProperty.Register("DisposeCommand", typeof(ICommand), typeof(ResourceView),
                new PropertyMetadata(null));

        /// <summary>
        /// Bubbles to ancestors. Loaded raises it only when RaiseLayoutLoaded is true, and only at
        /// Background priority.
        /// </summary>
        public static RoutedEvent LayoutLoadedEvent = EventManager.RegisterRoutedEvent("LayoutLoaded",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResourceView));

        /// <summary>
        /// Read only in Loaded, where false sets brdSelect's border to zero. Changes after load
        /// have no callback and are not applied.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ResourceView), new PropertyMetadata(true));

        public static readonly DependencyProperty RaiseLayoutLoadedProperty =
            DependencyProperty.Register("RaiseLayoutLoaded", typeof(bool), typeof(ResourceView),
                new PropertyMetadata(false));

        /// <summary>
        /// Mirrors the private _isMaximized flag that Maximize and Minimize write, and binds
        /// two-way so a bound source follows it. ProcessResize decides the toggle from
        /// _isMaximized, so setting this property from outside does not resize the grid.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty =
            DependencyProperty.Register("IsMaximized", typeof(bool), typeof(ResourceView),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, e) => { }));

        /// <summary>
        /// When this becomes true, keyboard focus is moved to brdSelect.
        /// brdSelect_IsKeyboardFocusWithinChanged writes focus-within back into IsSelected, so
        /// focus and selection follow each other.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(ResourceView), new PropertyMetadata(false,
                (d, e) =>
                {
                    var resourceView = d as ResourceView;
                    if ((bool)e.NewValue)
                    {
                        // If focus is already on brdSelect or one of its children, it is left
                        // where it is, so a focused child inside the cell keeps focus.
                        if (!resourceView!.brdSelect.IsKeyboardFocusWithin)
                        {
                            Keyboard.ClearFocus();
                            Keyboard.Focus(resourceView.brdSelect);
                        }
                    }
                   
                }));

        /// <summary>
        /// After load, any new value other than StateHelper.None toggles the cell, unless
        /// BlockResourceMove is set. Changing to None only restores a maximized cell. For example,
        /// a maximized view that gets None calls ProcessResize and minimizes, while a normal view
        /// that gets None does nothing. The callback only runs when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty ToggleLayoutProperty = DependencyProperty.Register("ToggleLayout", 
            typeof(StateHelper),typeof(ResourceView),
            new PropertyMetadata(StateHelper.None, (d, e) =>
            {
                var resourceView = d as ResourceView;

                if (resourceView!.IsLoaded)
                {
                    if (!StateHelper.None.Equals(e.NewValue))
                    {
                        if (resourceView.BlockResourceMove)
                            return;

                        resourceView.ProcessResize();
                    }
                    else
                    {
                        if (resourceView.IsMaximized)
                        {
                            resourceView.ProcessResize();
                        }
                    }
                }
                else
                {
                    if (e.NewValue.ToString() == null)
                    {
                        return;
                    }

                    // Before load the request is only recorded. Loaded then performs one
                    // ProcessResize toggle, without the BlockResourceMove or None checks made
                    // above.
                    resourceView._evaluateCellResize = true;
                }
            }));

        #endregion


        #region Property Declaration
        public int ViewOrder { get; set; }
        /// <summary>
        /// _isdown pairs a border press with its release. _dragIntended is set by a resource drop
        /// so the next Dispose leaves the layout alone. _inVmdcScope is read from the attached
        /// property on each Loaded. _isLoaded becomes true at the end of the first Loaded.
        /// </summary>
        private bool _isMaximized, _isdown, _dragIntended, _inVmdcScope, _isLoaded, _evaluateCellResize;
        /// <summary>
        /// Mouse position recorded on left button down, relative to the root. PreviewMouseMove
        /// measures movement from this point.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// _sender is the element that received the mouse down; a drag starts only when the move
        /// comes through the same element. _handleLoading holds a DataContext that arrived before
        /// load.
        /// </summary>
        private object _sender, _handleLoading;
        public string Title => "kljklj";
        public bool CanDetach => true;
        public bool IsStartup { get; set; }
        public Guid UniqueId => Guid.Empty;
        object IDetachableView.DataContext => base.DataContext;
        #endregion

        public ResourceView()
        {
            InitializeComponent();
            // A local null value stops this view from inheriting the parent's DataContext until
            // one is set explicitly.
            DataContext = null;
            Loaded += ResourceView_Loaded;
            Unloaded += ResourceView_Unloaded;
            IsVisibleChanged += ResourceView_IsVisibleChanged;
        }

        private void ResourceView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A maximized cell that becomes hidden outside VMDC scope restores the grid, so the
            // other cells are not left at zero size.
            if (IsVisible==false && _isMaximized && _inVmdcScope==false)
            {
                var grid = TreeHelper.FindParent<Grid>(this)!;
                Minimize(grid);
            }
        }


        private void ResourceView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Inside VMDC scope the drag handlers stay attached across unloads. Loaded only
            // attaches them there before the first load, so they are never added twice.
            if (_inVmdcScope==false)
            {
                Drop -= ResourceView_Drop;
                DragEnter -= ResourceView_DragEnter;
            }
        }

        private void ResourceView_Loaded(object sender, RoutedEventArgs e)
        {

            // _inVmdcScope is read further down, so the first Loaded always sees the default false
            // and attaches the handlers.
            if (_inVmdcScope==false || (_inVmdcScope && _isLoaded == false))
            {
                Drop += ResourceView_Drop;
                DragEnter += ResourceView_DragEnter;
            }

            if (RaiseLayoutLoaded)
            {
                // Background priority lets pending layout and render work finish before listeners
                // hear of the load.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    var e1 = new RoutedEventArgs(LayoutLoadedEvent);
                    RaiseEvent(e1);
                }));
            }

            if (ShowBorder == false)
            {
                brdSelect.BorderThickness = new Thickness(0);                
            }

           
            _inVmdcScope = (bool)GetValue(VmdcBehavior.InVmdcScopeProperty);

            // Replays a ToggleLayout request that arrived before load, as a single toggle.
            if (_evaluateCellResize)
            {
                _evaluateCellResize = false;
                ProcessResize();
            }

            // Applies a playerHolder DataContext that changed before load; only the last such
            // value is kept.
            if (_handleLoading != null)
            {
                HandleContent(_handleLoading);
                _handleLoading = null;
            }

            _isLoaded = true;
        }

        /// <summary>
        /// Content is pushed into the presenter only once the view is loaded. Earlier values wait
        /// in _handleLoading.
        /// </summary>
        private void PlayerHolder_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_isLoaded == false)
            {
                _handleLoading = e.NewValue;
                return;
            }
            _handleLoading = null;
            HandleContent(e.NewValue);
           
        }

        /// <summary>
        /// Works only when playerHolder's first child is a ContentPresenter. Content is replaced
        /// only when the hash codes of the current and new values differ. Null on both sides
        /// compares equal, so nothing is reassigned. Null content with a non-null value differs, so
        /// the value is stored in DataContent and set as Content.
        /// </summary>
        private void HandleContent(object val)
        {
            ContentPresenter presenter = playerHolder.Children.Count > 0
                ? playerHolder.Children[0] as ContentPresenter
                : null;

            if (presenter != null)
            {
                if (presenter.Content?.GetHashCode() != val?.GetHashCode())
                {
                    DataContent = val;
                    presenter.Content = DataContent;
                }
            }
        }

        public bool BlockResourceMove
        {
            get => (bool)GetValue(BlockResourceMoveProperty);
            set => SetValue(BlockResourceMoveProperty, value);
        }

        public ICommand SwapCommand
        {
            get => (ICommand)GetValue(SwapCommandProperty);
            set => SetValue(SwapCommandProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ICommand DisposeCommand
        {
            get => (ICommand)GetValue(DisposeCommandProperty);
            set => SetValue(DisposeCommandProperty, value);
        }

        public event RoutedEventHandler LayoutLoaded
        {
            add => AddHandler(LayoutLoadedEvent, value);
            remove => RemoveHandler(LayoutLoadedEvent, value);
        }

        public object DataContent { get; set; }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        public bool RaiseLayoutLoaded
        {
            get => (bool)GetValue(RaiseLayoutLoadedProperty);
            set => SetValue(RaiseLayoutLoadedProperty, value);
        }

        public bool IsVmdcContainer
        {
            get => (bool)GetValue(GridContainerControl.IsVmdcContainerProperty);
            set => SetValue(GridContainerControl.IsVmdcContainerProperty, value);
        }

        /// <summary>
        /// Adds this type as an owner of two properties registered by GridContainerControl, so they
        /// can be set on ResourceView. IsVmdcContainer reads and writes the shared property
        /// directly.
        /// </summary>
        static ResourceView()
        {
            GridContainerControl.DataContentProperty.AddOwner(typeof(ResourceView));
            GridContainerControl.IsVmdcContainerProperty.AddOwner(typeof(ResourceView));
        }
     

        public bool IsMaximized
        {
            get => (bool)GetValue(IsMaximizedProperty);
            set => SetValue(IsMaximizedProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public StateHelper ToggleLayout
        {
            get => (StateHelper)GetValue(ToggleLayoutProperty);
            set => SetValue(ToggleLayoutProperty, value);
        }


        /// <summary>
        /// A null argument leaves the current children in place. Otherwise the holder ends up with
        /// exactly this one presenter.
        /// </summary>
        public void AddPlayer(ContentPresenter playerControl)
        {
            if (playerControl == null)
                return;
            this.playerHolder.Children.Clear();
            this.playerHolder.Children.Add(playerControl);
        }

        /// <summary>
        /// Returns the first child only if it is a ContentPresenter, otherwise null. The holder and
        /// DataContent are always cleared. In a swap with an empty view the null result reaches
        /// AddPlayer, which then leaves that holder empty.
        /// </summary>
        public ContentPresenter RemovePlayer()
        {
            ContentPresenter presenter = playerHolder.Children.Count > 0 ? playerHolder.Children[0] as ContentPresenter : null;
            this.playerHolder.Children.Clear();
            DataContent = null;
            return presenter;
        }

        private void ResourceView_DragEnter(object sender, DragEventArgs e)
        {
            if (BlockResourceMove)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // A dragged view gets no effect when it is missing, when SwapCommand is null, or when
            // SwapCommand rejects its DataContext. The event is marked handled only when a view is
            // dragged over itself. Returning here skips the text conversion below.
            if (e.Data.GetDataPresent(typeof(ResourceView)))
            {
                var view = e.Data.GetData(typeof(ResourceView)) as ResourceView;


                if (view == null || (SwapCommand == null || SwapCommand.CanExecute(view.DataContext) == false))
                {
                    e.Effects = DragDropEffects.None;
                }

                if (view == this)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }

                return;
            }

            if (e.Data.GetDataPresent(typeof(DraggableResource)) == false)
            {
                e.Effects = DragDropEffects.None;

                // Text is converted to a DraggableResource once per data object. The Int32 entry
                // is stamped with this view's hash code, and the Int32 presence check keeps the
                // stamp of the first view entered.
                if (e.Data.GetDataPresent("Text") && !e.Data.GetDataPresent(typeof(Int32)))
                {
                    e.Data.SetData(typeof(DraggableResource), e.Data.ConvertToDraggableResource());
                    e.Data.SetData(typeof(Int32), this.GetHashCode());
                }
            }
        }

        private void ResourceView_Drop(object sender, DragEventArgs e)
        {
            // Once one view has handled a drop, every other view that receives the same drop marks
            // it handled and stops. The flag is reset to false when a drag starts here and set to
            // true on mouse up.
            if (GenericConstants.IsDropOperationHandled)
            {
                e.Handled = true;
                return;
            }

            // A blocked view marks the drop handled only inside VMDC scope. Otherwise the drop
            // keeps routing to ancestors.
            if (BlockResourceMove)
            {
                if (_inVmdcScope)
                {
                    e.Handled = true;
                }
                return;
            }

            var storageResource = e.Data.GetData(typeof(DraggableResource)) as DraggableResource;

            if (e.Data.GetDataPresent("Text"))
            {
                // A text drop onto the view whose hash code was stamped in DragEnter is marked
                // handled and goes no further.
                if ((int)e.Data.GetData(typeof(Int32)) == this.GetHashCode())
                {
                    e.Handled = true;
                    return;
                }

                if (storageResource != null)
                {
                    // Marks the drop as taken so other views receiving it do nothing.
                    GenericConstants.IsDropOperationHandled = true;
                }
            }

            if (storageResource != null)
            {
                // Tells the next Dispose not to restore a maximized layout.
                _dragIntended = true;

                if (Command != null && Command.CanExecute(storageResource))
                {
                    Command.Execute(storageResource);
                    e.Handled = true;
                }

                // Set after Command has run, from the DataContext of the element whose handler is
                // running.
                storageResource.MetaInfo = (sender as Control)?.DataContext;

            }
            else if (e.Data.GetDataPresent(typeof(ResourceView)))
            {
                var swapView = e.Data.GetData(typeof(ResourceView)) as ResourceView;

                if (swapView == this)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                // The presenters are exchanged first, then SwapCommand runs with the source view's
                // DataContext. Afterwards, at Background priority, FloatingViewCommand runs
                // against the nearest IFloatingViewContainer ancestor.
                if (swapView != null && SwapCommand != null && SwapCommand.CanExecute(swapView.DataContext))
                {
                    ContentPresenter swapViewContent = swapView.RemovePlayer();
                    ContentPresenter thisViewContent = this.RemovePlayer();


                    swapView.AddPlayer(thisViewContent);
                    this.AddPlayer(swapViewContent);

                    SwapCommand.Execute(swapView.DataContext);
                    e.Handled = true;
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        var selectedVideoStreamView = TreeHelper.VisualUpwardSearch<IFloatingViewContainer>(this, true);

                        GlobalRoutedCommands.FloatingViewCommand.Execute(null, selectedVideoStreamView as IInputElement);
                    }));
                }
                else if (swapView != null && SwapCommand == null)
                {
                    // With no SwapCommand, an empty DraggableResource is added to the data object
                    // under its own type.
                    e.Data.SetData(new DraggableResource());
                }
            }
        }

        private void ResourceView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inside VMDC scope a press raises a Click routed event from this view, with
            // DataContent as its Source, and no drag tracking starts.
            if (_inVmdcScope)
            {
                var args = new RoutedEventArgs
                {
                    RoutedEvent = ButtonBase.ClickEvent,
                    Source = this.DataContent
                };

                RaiseEvent(args);
                return;
            }

            this._sender = sender;
            _startPoint = e.GetPosition(null);

        }

        /// <summary>
        /// A drag starts when the move comes through the same element that got the press, the left
        /// button is held, and movement passes the system drag thresholds. For example, a press at
        /// (10,10) and a move to (10,30) give a difference of (0,-20), and 20 is compared with
        /// MinimumVerticalDragDistance. An event with Timestamp -1 also starts a drag. Content
        /// inside a PresetsControl, and elements marked with SkipDrag, never start one.
        /// </summary>
        private void ResourceView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = _startPoint - mousePos;

            var leftButtonDrag =
            e.LeftButton == MouseButtonState.Pressed &&
            (Math.Abs(diff.X)
            > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(diff.Y)
            > SystemParameters.MinimumVerticalDragDistance);

            bool mergedMouseGestureDrag = e.Timestamp == -1;

            bool presetContent = e.OriginalSource is UIElement source && TreeHelper.FindParent<PresetsControl>(source) != null;

            bool skipDrag = SkipDragBehavior.GetSkipDrag(e.OriginalSource as FrameworkElement);

            if (_sender==sender && (leftButtonDrag || mergedMouseGestureDrag) && presetContent==false && skipDrag==false)
            {
                // Clearing _sender means one press starts at most one drag.
                _sender = null;

                DataObject dragData = new DataObject(GetType(), this);

                // DoDragDrop runs a blocking drag loop, so it is queued to run after this handler
                // returns. The shared flag is reset first so drops during this drag are processed.
                Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        GenericConstants.IsDropOperationHandled = false;
                        DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                    }
                    catch (Exception)
                    {

                    }
                }));

            }

        }

        /// <summary>
        /// A release ends any pending drag start. Setting the flag makes Drop handlers ignore drops
        /// until the next drag resets it.
        /// </summary>
        private void ResourceView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _sender = null;
            GenericConstants.IsDropOperationHandled = true;
        }

        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isdown = true;
        }
        /// <summary>
        /// Focus goes to the border only when the press and release both hit it and playerHolder
        /// has no DataContext.
        /// </summary>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isdown)
            {
                _isdown = false;

                if (this.playerHolder.DataContext == null)
                {
                    Keyboard.Focus(sender as Border);
                }
            }
        }

        /// <summary>
        /// Called with null from playerCtrl_Click. In that case the SkipResize check and the
        /// left-button check both pass, and nothing is marked handled.
        /// </summary>
        private void playerCtrl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BlockResourceMove)
            {
                return;
            }

            var resizeDisabled = e?.OriginalSource is FrameworkElement f
                && SkipResizeBehavior.GetSkipResize(f);

            if (resizeDisabled)
            {
                return;
            }

            if (e != null)
            {
                e.Handled = true;

                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }
            }

            ProcessResize();

        }

        /// <summary>
        /// Row and column come from this view's Grid attached properties, and _isMaximized picks
        /// the direction of the toggle. Outside VMDC scope, keyboard focus returns to brdSelect at
        /// Background priority after the layout change.
        /// </summary>
        private void ProcessResize()
        {
            Grid grid = TreeHelper.FindParent<Grid>(this);
            var row = (int)GetValue(Grid.RowProperty);
            var col = (int)GetValue(Grid.ColumnProperty);

            if (this._isMaximized)
            {
                Minimize(grid);
            }
            else
            {
                Maximize(grid, row, col);
            }

            if (_inVmdcScope == false)
            {
                Dispatcher.InvokeAsync(() => Keyboard.Focus(brdSelect), DispatcherPriority.Background);
            }
        }
               
        public UIElement GetBorder()
        {
            return brdSelect;
        }

        /// <summary>
        /// In a 2x2 grid with this view at row 1, column 0, the row heights become [0px, 100*] and
        /// the column widths [100*, 0px], leaving only this cell visible. Players in every other
        /// VideoControl in the grid are hidden.
        /// </summary>
        private void Maximize(Grid grid, int row, int col)
        {
            IsMaximized = true;
            _isMaximized = true;
            var players = TreeHelper.FindVisualChildren<VideoControl>(grid);
            var ctrl = TreeHelper.GetVisualChildOfType<VideoControl>(playerHolder);

            players.ToList().ForEach(v =>
            {
                if (v != ctrl)
                {
                    v.HidePlayers();
                }
            });

            for (int i = 0; i < grid.RowDefinitions.Count; i++)
            {
                if (i == row)
                {
                    grid.RowDefinitions[i].Height = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    grid.RowDefinitions[i].Height = new GridLength(0, GridUnitType.Pixel);
                }
            }

            for (int j = 0; j < grid.ColumnDefinitions.Count; j++)
            {
                if (j == col)
                {
                    grid.ColumnDefinitions[j].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    grid.ColumnDefinitions[j].Width = new GridLength(0, GridUnitType.Pixel);
                }
            }

            if (ctrl != null)
            {
                // This view's VideoControl is collapsed and then made visible again at Input
                // priority, after the new sizes take effect.
                ctrl.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ctrl.SetCurrentValue(VisibilityProperty, Visibility.Visible);

                }), DispatcherPriority.Input);
            }

            var fullScreenContainer = TreeHelper.FindParent<GridContainerControl>(grid);
            // Reports the new state, true here, to the nearest GridContainerControl ancestor.
            Module.Commands.RoutedCommands.CellResizeCommand.Execute(_isMaximized, fullScreenContainer);
        }

        /// <summary>
        /// Every row and column gets the same 50* weight, so the cells share space equally whatever
        /// their count; a 3x3 grid gives each row and column one third.
        /// </summary>
        private void Minimize(Grid grid)
        {
            IsMaximized = false;
            _isMaximized = false;

            for (int i = 0; i < grid.RowDefinitions.Count; i++)
            {
                grid.RowDefinitions[i].Height = new GridLength(50, GridUnitType.Star);
            }

            for (int j = 0; j < grid.ColumnDefinitions.Count; j++)
            {
                grid.ColumnDefinitions[j].Width = new GridLength(50, GridUnitType.Star);
            }

            var players = TreeHelper.FindVisualChildren<VideoControl>(grid);
            // The grid stays collapsed until the queued Input-priority action has shown all
            // players again.
            grid.SetCurrentValue(VisibilityProperty, Visibility.Collapsed);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                players.ToList().ForEach(v => v.ShowPlayers());
                grid.SetCurrentValue(VisibilityProperty, Visibility.Visible);
            }), DispatcherPriority.Input);

            var fullScreenContainer = TreeHelper.FindParent<GridContainerControl>(grid);
            Module.Commands.RoutedCommands.CellResizeCommand.Execute(_isMaximized, fullScreenContainer);
        }

        private void userCtrl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks from elements tagged with MapControl's type never toggle size, and
            // neither does anything inside VMDC scope.
            if ((e.OriginalSource as FrameworkElement)?.Tag == typeof(MapControl))
            {
                return;
            }

            if (_inVmdcScope)
            { 
                return;
            }

            // Passes on to the shared double-click logic, including its BlockResourceMove and
            // SkipResize checks.
            playerCtrl_MouseDoubleClick(sender, e);
        }

        private void playerCtrl_Click(object sender, RoutedEventArgs e)
        {
            // A click that starts on a PlayerAdapter or PTZPanControl toggles the cell size as a
            // left double-click would.
            if (e.OriginalSource is PlayerAdapter || e.OriginalSource is PTZPanControl)
            {
                playerCtrl_MouseDoubleClick(sender, null);
            }
        }

        /// <summary>
        /// Clears the first presenter and replaces it with a fresh empty ContentPresenter. This
        /// keeps a presenter in slot 0 for HandleContent and AddPlayer swaps.
        /// </summary>
        public void Dispose()
        {
            ContentPresenter presenter = playerHolder.Children.Count > 0 ? playerHolder.Children[0] as ContentPresenter : null;


            if (presenter != null)
            {
                presenter.Content = null;
                presenter.DataContext = null;
                this.playerHolder.Children.Clear();
                this.playerHolder.Children.Add(new ContentPresenter
                {
                    
                });
            }

            DataContent = null;

            // A maximized view restores the grid unless a resource drop happened since the last
            // Dispose. _dragIntended is then reset, so only one Dispose is affected.
            if (_isMaximized && !_dragIntended)
                ProcessResize();

            _dragIntended = false;
        }

        private void brdSelect_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        private void brdSelect_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Outside QA mode the view exposes no automation peer.
            if (AppConfigService.QAModeEnabled == false)
            {
                return null;
            }

            return base.OnCreateAutomationPeer();

        }

        private void brdSelect_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsSelected follows whether focus is on brdSelect or any element inside it; the boxed
            // bool is read back by parsing its text.
            IsSelected = bool.Parse(e.NewValue.ToString());
        }

    }
}

/*
 * Hosts a presets list with a header, close and select commands and a loading flag, all exposed as
 * dependency properties for the surrounding view to bind. Once loaded, it stores its ancestor
 * Window as the target for the border's mouse handlers. Those handlers forward press, drag and
 * release to global routed commands with the parameter "CustomHeader". A press sets a flag and
 * captures the mouse, moves are forwarded only while the flag is set, and release forwards, frees
 * the capture and clears the flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dravavik.Common.UI.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using System.Collections.ObjectModel;

namespace Dravavik.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for PresetsControl.xaml
    /// </summary>
    public partial class PresetsControl : UserControl
    {

        /// <summary>
        /// Registered with a literal name that must stay equal to the HeaderText property below;
        /// defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(PresetsControl), new PropertyMetadata(""));
        public static readonly DependencyProperty CloseWindowCommandProperty = DependencyProperty.Register(nameof(CloseWindowCommand), typeof(ICommand), typeof(PresetsControl), new PropertyMetadata());
        public static readonly DependencyProperty SelectItemCommandProperty = DependencyProperty.Register(nameof(SelectItemCommand), typeof(ICommand), typeof(PresetsControl), new PropertyMetadata());
        public static readonly DependencyProperty PresetsListProperty = DependencyProperty.Register(nameof(PresetsList), typeof(ObservableCollection<PresetsModel>), typeof(PresetsControl), new PropertyMetadata(null));
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(PresetsControl), new PropertyMetadata(false));

        public PresetsControl()
        {
            InitializeComponent();

            Loaded += PresetsControl_Loaded;
        }

        /// <summary>
        /// Runs on Loaded rather than in the constructor, since the control has no parent until it
        /// is placed in a tree; until then _window is null.
        /// </summary>
        private void PresetsControl_Loaded(object sender, RoutedEventArgs e)
        {
            _window = TreeHelper.FindParent<Window>(this);
        }

        /// <summary>
        /// Sets Handled on every double click it receives, without acting on it.
        /// </summary>
        private void PresetsControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }
        public ICommand CloseWindowCommand
        {
            get { return (ICommand)GetValue(CloseWindowCommandProperty); }
            set { SetValue(CloseWindowCommandProperty, value); }
        }
        public ICommand SelectItemCommand
        {
            get { return (ICommand)GetValue(SelectItemCommandProperty); }
            set { SetValue(SelectItemCommandProperty, value); }
        }

        public ObservableCollection<PresetsModel> PresetsList
        {
            get { return (ObservableCollection<PresetsModel>)GetValue(PresetsListProperty); }
            set { SetValue(PresetsListProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        private bool _isMouseDown;
        private Window _window;

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseUp arriving at the border after the pointer
        /// leaves it, so dragging the header continues past its edge.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = true;
            border.CaptureMouse();
            GlobalRoutedCommands.MouseDownCommand.Execute("CustomHeader", _window);
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {

            // Plain hover over the border forwards nothing; only moves between a press and its
            // release do.
            if (_isMouseDown)
            {
                GlobalRoutedCommands.MouseMoveCommand.Execute("CustomHeader", _window);
            }
        }
        /// <summary>
        /// Forwards the release even if no press was seen, then drops capture and the flag so later
        /// hovering is ignored.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            GlobalRoutedCommands.MouseUpCommand.Execute("CustomHeader", _window);
            border.ReleaseMouseCapture();
            _isMouseDown = false;
        }
    }
}

/*
 * Header control that exposes a caption and two flags as dependency properties. It hides itself
 * from UI automation unless QA mode is enabled in AppConfigService, and it offers Dispose to tear
 * down its visual content by hand.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Behaviors;
using Dravavik.Common.UI.Helpers;
using Telerik.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using Dravavik.Common.Services;

namespace Dravavik.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for ResourceHeaderControl.xaml
    /// </summary>
    public partial class ResourceHeaderControl : UserControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ResourceHeaderControl), new PropertyMetadata(default(string)));
        /// <summary>
        /// Defaults to false; nothing in this class reads or writes it apart from the wrapper
        /// below.
        /// </summary>
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
                            nameof(IsAdornerVisible),
                            typeof(bool),
                            typeof(ResourceHeaderControl),
                            new PropertyMetadata(false));

        public static readonly DependencyProperty IsWaitingAfterMouseOutProperty = DependencyProperty.Register(
            nameof(IsWaitingAfterMouseOut),
            typeof(bool),
            typeof(ResourceHeaderControl),
            new PropertyMetadata(false));

        public ResourceHeaderControl()
        {
            InitializeComponent();
        }

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        /// <summary>
        /// Returning null leaves the control with no automation element of its own, so automation
        /// clients see no peer for it.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Mute the automation peer when QA mode is disabled
            if (!AppConfigService.QAModeEnabled) return default;
            return base.OnCreateAutomationPeer();
        }

        /// <summary>
        /// Clears resources and content in place. outerContentPresenter is checked for null before
        /// use and then set to null, so a second call skips it, while GridContainer is cleared on
        /// every call without a check.
        /// </summary>
        public void Dispose()
        {
            this.Resources.Clear();

            if (outerContentPresenter != null)
            {
                // Detaching Content before clearing releases the presenter's reference to whatever
                // it was showing.
                outerContentPresenter.Content = null;
                outerContentPresenter.Resources.Clear();
            }

            outerContentPresenter = null;

            GridContainer.Children.Clear();
        }

        public bool IsAdornerVisible
        {
            get => (bool)GetValue(IsAdornerVisibleProperty);
            set => SetValue(IsAdornerVisibleProperty, value);
        }

        public bool IsWaitingAfterMouseOut
        {
            get => (bool)GetValue(IsWaitingAfterMouseOutProperty);
            set => SetValue(IsWaitingAfterMouseOutProperty, value);
        }
    }
}

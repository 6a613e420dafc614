/*
 * A tab view that hides itself while its arranged size differs from its actual size, and shows
 * itself again once arranging has paused for 200 ms. It also listens for overlay events on the
 * Prism event aggregator. When an event's context text matches this view's UI context value, it
 * runs the overlay notification button's command with the event state. Dispose ends that event
 * subscription. An automation peer is created only in QA mode.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Prism.Events;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using ReactiveUI;

namespace Dravavik.Monitoring.Views
{
    /// <summary>
    /// Interaction logic for TabContentView.xaml
    /// </summary>
    public partial class TabContentView : IDetachableView, IInjectableView, IDisposable
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(TabContentView), new PropertyMetadata(string.Empty));
        private readonly Subject<object> _stream = new();
        private readonly IDisposable _eventSubscription;
        public int ViewOrder { get; set; }
        public string Title => "Hello";

        public bool CanDetach => true;
        public bool IsStartup { get; set; }
        public Guid UniqueId => Guid.Empty;
        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
        object IDetachableView.DataContext => base.DataContext;

        public TabContentView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // Throttle emits only after 200 ms pass with no newer value, so repeated arranges
            // during a resize keep the view collapsed until they stop. ObserveOn brings the
            // Visibility change back to the UI thread, because Throttle's timer fires on another
            // scheduler.
            _stream.Throttle(TimeSpan.FromMilliseconds(200)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(v => this.Visibility = Visibility.Visible);

            _eventSubscription = eventAggregator.GetEvent<OverlayEvent>()
                    .Subscribe(HandleOverEventNotifications);
        }

        private void HandleOverEventNotifications(OverlayEventContext context)
        {

            var wid = GetValue(Common.UI.Behaviors.UIContextBehavior.UiContextProperty);
            // Both sides are compared by their ToString text, so contexts of different types that
            // print the same still match.
            if (string.Equals(context.Context.ToString(), wid.ToString()))
                this.OverlayNotificationButton?.Command?.Execute(context.State);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var result = base.ArrangeOverride(arrangeBounds);
            // The size differs from the actual size while a resize is in progress. Each push
            // restarts the throttle window.
            if (result.Width != this.ActualWidth || result.Height != this.ActualHeight)
            {
                this.Visibility = Visibility.Collapsed;
                _stream.OnNext(new object());
            }

            return result;
        }

        public void Dispose()
        {
            // Releasing the aggregator subscription stops overlay events from reaching this view.
            _eventSubscription?.Dispose();
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // Outside QA mode it returns null, so UI automation gets no peer for this view.
            if (Common.Services.AppConfigService.QAModeEnabled)
                return base.OnCreateAutomationPeer();

            return null;
        }
    }
}

/*
 * Keeps player controls handed over by DisposePlayerEvent in the visual tree while the player
 * service pre-stops their session, then disposes them. On first Loaded it resolves the logger,
 * player service and event aggregator from the Prism container and subscribes once.
 */
namespace Dravavik.Bootstrapper.Views
{
    using System.Windows.Controls;
    using Prism.Events;
    using Prism.Ioc;
    using Common.Contracts;
    using Common.UI.Helpers;
    using System.Windows;
    using System.Windows.Threading;
    using Services;
    using Helpers;
    using Services.AppResources.Strings;
    using System.Threading.Tasks;

    internal class DisposalGrid : Grid
    {
        private bool _isLoaded;
        private IEventAggregator _eventAggregator;
        private IPlayerService _playerService;
        private ISystemLogger _logger;

        public DisposalGrid()
        {
            this.Loaded += DisposalGrid_Loaded;
        }

        private void DisposalGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after the grid is re-parented. The flag keeps to a single
            // subscription.
            if (!_isLoaded)
            {
                _isLoaded = true;
                var factory = ContainerLocator.Container.Resolve<ILoggerFactory>();
                _logger = factory.GetSystemLogger("MediaPlayer");
                _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
                _eventAggregator = ContainerLocator.Container.Resolve<IEventAggregator>();
                _eventAggregator.GetEvent<DisposePlayerEvent>().Subscribe(HandleDispose);
            }
  
        }

        private async void HandleDispose(DisposePlayerContext c)
        {
            // The control stays parented here while PreStop runs.
            this.Children.Add(c.Control);
           Task preStop = _playerService.PreStop(c.SessionId);
           // The wait is capped at 900,000 ms, which is 15 minutes.
           Task timer = Task.Delay(900_000);
           await Task.WhenAny(preStop, timer);

           // A faulted PreStop counts as completed, so only a PreStop still running when the timer
           // wins is logged.
           if(!preStop.IsCompleted && !preStop.IsFaulted)
           {
               _logger.Error("Delayed/Missing Ack for SessionId : " + c.SessionId);
           }
   
            _logger.Info("Disposing WinHandles for SessionId : " + c.SessionId);
            this.Children.Remove(c.Control);

            // The hosted child is disposed before its host control.
            c.Control.Child?.Dispose();
            c.Control.Child = null;
            c.Control.Dispose();
        }
    }
}

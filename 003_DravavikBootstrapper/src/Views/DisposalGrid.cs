/*
 * Keeps a player control that is being disposed inside this grid until the player service
 * acknowledges the stop of its session, then disposes it. On the first Loaded it resolves a
 * logger, the player service and the event aggregator, then subscribes to DisposePlayerEvent. Each
 * event calls PreStop and waits for the acknowledgement or 900000 ms (fifteen minutes), whichever
 * comes first.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Helpers;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.Startup;
using Dravavik.Common.UI.Controls.PlayerControl.CustomControl;
using Prism.Events;
using Prism.Ioc;
using Dravavik.Common.UI.Models;
using System.Threading.Tasks;

namespace Dravavik.Bootstrapper.Views
{
    class DisposalGrid : Grid
    {
        private bool _isLoaded = false;
        private IEventAggregator _eventAggregator;
        private IPlayerService _playerService;
        private ISystemLogger _logger;
        public DisposalGrid()
        {
            this.Loaded += DisposalGrid_Loaded;
        }

        private void DisposalGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; the flag keeps the resolution and subscription to
            // one time.
            if (!_isLoaded)
            {
                _isLoaded = true;
                var loggerFactory=ContainerLocator.Container.Resolve<ILoggerFactory>();
                _logger = loggerFactory.GetSystemLogger("MediaPlayer");
                _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
                _eventAggregator = ContainerLocator.Container.Resolve<IEventAggregator>();
                _eventAggregator.GetEvent<DisposePlayerEvent>().Subscribe(HandleDispose);
            }
        }

        private  async void HandleDispose(DisposePlayerContext c)
        {
            try
            {
                this.Children.Add(c.Control);
                var ackTask = _playerService.PreStop(new[] { c.SessionId });
                var delayTask =Task.Delay(900000);
                await Task.WhenAny(ackTask, delayTask);
                // IsFaulted implies IsCompleted, so this logs only when the delay finished first.
                if (!ackTask.IsCompleted && !ackTask.IsFaulted)
                {
                    _logger.Error("Delayed/Missing Ack for SessionId : " + c.SessionId);
                }
                _logger.Info("Disposing WinHandles for SessionId : " + c.SessionId);
                this.Children.Remove(c.Control);
                // The child is disposed and detached before the control itself is disposed.
                c.Control.Child?.Dispose();
                c.Control.Child = null;
                c.Control.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}

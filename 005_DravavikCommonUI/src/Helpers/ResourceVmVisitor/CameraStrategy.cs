/*
 * Decides whether a camera can be played straight from the device by pinging its live stream
 * address and turning each ping result into CanExecute.
 */
using System.Reactive.Disposables;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    /// <summary>
    /// Plays straight from the camera while its stream address answers.
    /// </summary>
    public class CameraStrategy : Strategy
    {
        public CameraStrategy(IResourceNotificationService resourceNotificationService, IServerStatusNotifier serverStatusNotifier,
            INetworkBeater pingService, ResourceModel resourceModel)
            : base(resourceNotificationService, serverStatusNotifier, pingService, resourceModel)
        {
        }

        public override void Activate()
        {
            // With no model or no notification service, the url is null and Activate returns
            // without watching, so CanExecute stays null.
            var url = _resourceModel == null ? null : _resourceNotificationService?.GetHttpLiveStreamUrl(_resourceModel.Id);
            if (string.IsNullOrWhiteSpace(url) || _pingService == null) return;
            _subscriptions.Add(_pingService.Subscribe(url).Subscribe(v => CanExecute = v));
            _pingService.Start(url);
            // Disposing the strategy disposes _subscriptions in the order they were added, which
            // drops the ping subscription and then stops pinging this url.
            _subscriptions.Add(Disposable.Create(() => _pingService.Stop(url)));
        }
    }
}

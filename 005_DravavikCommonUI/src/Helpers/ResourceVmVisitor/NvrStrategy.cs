/*
 * Makes the recorder path playable exactly while the recording status stream for the resource's id
 * reports true.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    /// <summary>
    /// Plays from the recorder while it records the camera.
    /// </summary>
    public class NvrStrategy : Strategy
    {
        public NvrStrategy(IResourceNotificationService resourceNotificationService, IServerStatusNotifier serverStatusNotifier,
            INetworkBeater pingService, ResourceModel resourceModel)
            : base(resourceNotificationService, serverStatusNotifier, pingService, resourceModel)
        {
        }

        public override void Activate()
        {
            // Without a model or a service nothing is subscribed, so CanExecute stays null and the
            // visitor never hears from this source.
            if (_resourceModel == null || _resourceNotificationService == null) return;
            _subscriptions.Add(_resourceNotificationService.SubscribeToRecordingStatus(_resourceModel.Id).Subscribe(v => CanExecute = v));
        }
    }
}

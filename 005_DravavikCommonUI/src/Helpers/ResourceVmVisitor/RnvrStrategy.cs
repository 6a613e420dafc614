using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    /// <summary>
    /// Plays through the application server from the remote recorder the camera belongs to, while the
    /// server can be reached.
    /// </summary>
    public class RnvrStrategy : Strategy
    {
        public RnvrStrategy(IResourceNotificationService resourceNotificationService, IServerStatusNotifier serverStatusNotifier,
            INetworkBeater pingService, ResourceModel resourceModel)
            : base(resourceNotificationService, serverStatusNotifier, pingService, resourceModel)
        {
        }

        public override void Activate()
        {
            if (_resourceModel == null || _resourceModel.NvrId == Guid.Empty || _serverStatusNotifier == null) return;
            _subscriptions.Add(_serverStatusNotifier.ServerStatus.Subscribe(v => CanExecute = v));
        }
    }
}

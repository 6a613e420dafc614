using System;
using System.Reactive.Disposables;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Helpers.ResourceVmVisitor
{
    /// <summary>
    /// One way a camera's video can be played (from the recorder, a remote recorder or the camera).
    /// It watches whether its source can be reached and tells AVStrategyVisitor when that changes;
    /// the visitor plays from the reachable source of lowest Priority.
    /// </summary>
    public abstract class Strategy : IDisposable
    {
        protected readonly IResourceNotificationService _resourceNotificationService;
        protected readonly IServerStatusNotifier _serverStatusNotifier;
        protected readonly INetworkBeater _pingService;
        protected readonly ResourceModel _resourceModel;
        protected readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        protected Strategy(IResourceNotificationService resourceNotificationService, IServerStatusNotifier serverStatusNotifier,
            INetworkBeater pingService, ResourceModel resourceModel)
        {
            _resourceNotificationService = resourceNotificationService;
            _serverStatusNotifier = serverStatusNotifier;
            _pingService = pingService;
            _resourceModel = resourceModel;
        }

        public int Priority { get; set; }

        public StrategyModel StrategyModel { get; set; }

        private bool? _canExecute;
        /// <summary>
        /// Null until the source has been heard from.
        /// </summary>
        public bool? CanExecute
        {
            get => _canExecute;
            protected set
            {
                if (_canExecute == value) return;
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, value == true);
            }
        }

        public event Action<Strategy, bool> CanExecuteChanged;

        /// <summary>
        /// Starts watching the source.
        /// </summary>
        public abstract void Activate();

        public virtual void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}

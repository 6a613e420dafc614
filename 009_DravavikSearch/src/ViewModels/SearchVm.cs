/*
 * Base for each search type's view model hosted in the search tab region. The constructor creates
 * the audit logger, runs Init and then the subclass's Initialize, and subscribes Logout to the
 * shutdown event. Navigation hooks accept every request and target; leaving closes the floating
 * view and arriving hands it this context. Load resets the search and selects the item named by an
 * "id" parameter. Setting ResourceModel calls OnResourceModelUpdate for subclasses to react.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation.Regions;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Module;

namespace Dravavik.Search.ViewModels
{
    public abstract class SearchVm : ModuleVmBase, IConfirmCustomNavigationRequest
    {
        protected IAuditLogger _auditLogger;
        private Prism.Events.SubscriptionToken _subscriptionToken;
        private bool _isLicensed = true;
        private string _resourceIconKey;
        private ResourceModel _resourceModelUsed;
        private SearchControlVm _searchControlVm;

        protected SearchVm()
        {
            _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.SearchLogger);
            Init();
            // Initialize is abstract and called from this constructor, so a subclass's override
            // runs before that subclass's own constructor body.
            Initialize();
            var eventAggregator = ContainerLocator.Container.Resolve<IEventAggregator>();
            // Logout also runs when the shutdown event is published.
            _subscriptionToken = eventAggregator.GetEvent<ShutdownEvent>().Subscribe(Logout);
        }

        public string Header { get; set; }

        public string IconKey { get; set; }

        public bool IsLicensed
        {
            get => _isLicensed;
            set => SetProperty(ref _isLicensed, value);
        }

        public int Order { get; set; }

        public string ResourceIconKey
        {
            get => _resourceIconKey;
            set => SetProperty(ref _resourceIconKey, value);
        }

        public ResourceModel ResourceModel
        {
            get => _resourceModelUsed;
            set
            {
                SetProperty(ref _resourceModelUsed, value);
                // OnResourceModelUpdate runs on every assignment, including one with an unchanged
                // value, since SetProperty's result is not checked.
                OnResourceModelUpdate(value);
            }
        }

        public SearchControlVm SearchControlVm
        {
            get => _searchControlVm;
            set => SetProperty(ref _searchControlVm, value);
        }

        public string SearchType { get; set; }

        public abstract void Initialize();

        public abstract void LogClick();

        public abstract void Logout();

        public virtual void ChangePlayerState(bool isActivated)
        {
        }

        public virtual void ConfirmNavigationRequest(Action<bool> actionChain)
        {
            actionChain(true);
        }

        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void Load(NavigationContext navigationContext)
        {
            // With no context or no "id" parameter, Load does nothing; otherwise the id text must
            // parse as a Guid, or Guid.Parse throws FormatException.
            object id = navigationContext?.Parameters["id"];
            if (id == null)
                return;
            Reset();
            SearchControlVm.SetSelectedItem(Guid.Parse(id.ToString()));
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IFloatingViewService?.CloseView(null);
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Queued at Loaded priority on the UI dispatcher rather than run inline; nothing is
            // queued when no application or dispatcher exists.
            Application.Current?.Dispatcher?.InvokeAsync(() => { IFloatingViewService?.SetContext(Context); },
                DispatcherPriority.Loaded);
        }

        public virtual void Reset()
        {
        }

        public virtual void ResetSearch()
        {
        }

        public virtual void ResumeSearch()
        {
        }

        protected override void OnLogout()
        {
            base.OnLogout();
            // Forwards to the abstract Logout so each search type clears its own state.
            Logout();
        }

        protected virtual void OnResourceModelUpdate(ResourceModel value)
        {
        }
    }
}

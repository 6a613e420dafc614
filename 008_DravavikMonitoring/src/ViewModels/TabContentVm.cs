using System.Reactive.Disposables;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Helpers;
using Dravavik.Monitoring.Persistence;

namespace Dravavik.Monitoring.ViewModels
{
    /// <summary>
    /// Base of one tab of a monitoring window: the layout, alarm and VMDC tabs override its hooks,
    /// and TabVm drives every tab through it.
    /// </summary>
    public abstract class TabContentVm : ModuleVmBase
    {
        private bool _isActive;
        private string _header;
        private string _iconKey;
        private MonitorInfoResponse _monitorInfoResponse;

        /// <summary>
        /// Subscriptions this tab holds until it is disposed.
        /// </summary>
        protected readonly CompositeDisposable _subscriptions = new();

        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Raised when the tab asks its strip to close it.
        /// </summary>
        public event EventHandler RequestDisposal;

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value, () => IsActiveChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string IconKey
        {
            get => _iconKey;
            set => SetProperty(ref _iconKey, value);
        }

        public IDialogService DialogService { get; set; }

        public MonitorInfoResponse MonitorInfoResponse
        {
            get => _monitorInfoResponse;
            set
            {
                _monitorInfoResponse = value;
                OnMonitorInfoChanged();
            }
        }

        /// <summary>
        /// For a monitor without a VMDC grid the grid id is -1.
        /// </summary>
        public bool IsVmdcParticipant => MonitorInfoResponse?.GridId > -1;

        public virtual bool IsAlarmMonitor => false;

        public virtual bool BlockResourceMove { get; set; }

        /// <summary>
        /// Set when the tab was filled from a saved view or tour.
        /// </summary>
        public bool ContainerLayoutAdded { get; set; }

        public bool PreDispose { get; set; }

        public bool CanBeDisposed { get; set; }

        internal MonitoringRunContext MonitoringRunContext => RunContext as MonitoringRunContext;

        protected internal void RaiseRequestDisposal() => RequestDisposal?.Invoke(this, EventArgs.Empty);

        protected virtual void OnMonitorInfoChanged()
        {
        }

        public virtual bool AccomodateResource(ResourceActionModel resourceActionModel) => false;

        public virtual bool CanExecuteGroupActionCommand(string action) => true;

        public virtual void ChangePlayerState(bool isActivated)
        {
        }

        public virtual string GetLayout() => null;

        public virtual TabContentVmState GetState() => null;

        public virtual void LoadState(TabContentVmState state)
        {
        }

        public virtual void HandleMaximized(bool? isMaximized)
        {
        }

        public virtual void HandlePlcCommand(BaseCommand command)
        {
        }

        public virtual void HandleVmdcMessages(VmdcMessage vmdcMessage)
        {
        }

        public virtual Task InvokeGroupAction(string action) => Task.CompletedTask;

        public virtual void NotifyVmdcState(bool cascade = false)
        {
        }

        public virtual void NotifyVmdPassiveState()
        {
        }

        public virtual void OnBeforeDetaching()
        {
        }

        public virtual void OnLoad()
        {
        }

        internal virtual void ResetLayout()
        {
        }
    }
}

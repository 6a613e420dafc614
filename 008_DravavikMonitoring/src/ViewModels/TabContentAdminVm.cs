/*
 * Shows the VMDC monitors as a grid of resource tiles and sends their layout requests and commands
 * to the VMDC monitoring service. The constructor hands a shared data fabric to a new GridVm,
 * subscribes to the service's message stream through Filter and starts LoadVmdcMonitor on a
 * thread-pool task. Loading adds one resource view model per participant to the grid and asks each
 * for its state; messages that pass the filter then go to the grid. The selected tile gates the
 * change-layout and stop commands, and Dispose ends the subscription and publishes a close event.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Helpers;
using Dravavik.Monitoring.Persistence;
using ResourceKeys = Dravavik.Monitoring.Helpers.ResourceKeys;
using Dravavik.Monitoring.ViewModels.Vmdc;

namespace Dravavik.Monitoring.ViewModels
{
    public class TabContentAdminVm : TabContentLayoutVm
    {
        private ISystemLogger _logger;
        private readonly IEventAggregator _eventAggregator;
        private IUserSettingsService _userSettingsService;
        private readonly IDisposable _disposable;
        private readonly IVmdcMonitoringService _vmdcMonitoringService;

        private ICommand _selectCommand;
        private VmdcResourceVm _selectedVmdcResourceVm;
        private DelegateCommand<object> _stopCommand;

        public TabContentAdminVm(IEventAggregator eventAggregator, IDialogService dialogService,
            IResourceService resourceService, IAuthZService authZService,
            IUserSettingsService userSettingsService, IVmdcMonitoringService vmdcMonitoringService) : base(dialogService, resourceService, authZService, vmdcMonitoringService)
        {
            Header = ResourceKeys.VMDC;
            _logger = _loggerFactory.GetSystemLogger(ModuleName);
            _vmdcMonitoringService = vmdcMonitoringService;
            _resourceService = resourceService;
            _userSettingsService = userSettingsService;
            _eventAggregator = eventAggregator;

            // The same fabric object is given to the grid below, so the grid sees the
            // MonitorInfoResponse set here.
            _dataFabric.MonitorInfoResponse = MonitorInfoResponse;
            this.GridVm = new GridVm(resourceService) { IsVmdcResource = true, TemplateKey = LayoutTemplateKeys.Vmdc_Layout, BlockResourceMove = true, DataFabric = _dataFabric };
            // The subscription is kept so Dispose can end it; only messages accepted by Filter
            // reach HandleVmdcMessages.
            _disposable = _vmdcMonitoringService.VmdcMessageStream.Where(Filter).Subscribe(HandleVmdcMessages);
            // The task is not awaited, so the constructor returns before any resources are loaded.
            Task.Run(async () => { await LoadVmdcMonitor(); });
        }

        protected override void OnRunContextChanged()
        {
            //Do nothing
        }
        public override void OnLoad()
        {
            //Do nothing
        }

        public override TabContentVmState GetState()
        {
            return new TabContentVmState { IsVmdcTab = true };
        }

        private bool Filter(VmdcMessage v)
        {
            // Replies always pass. Data messages pass only when their payload, cast to
            // VmdcContext, carries this tab's detached view id: with DetachedViewId 5, a Data
            // message for view 5 passes and one for view 7 does not. A null message fails both
            // tests because v?.CommandType is null.
            return v?.CommandType == CommandType.Reply || (v?.CommandType == CommandType.Data && ((VmdcContext)v.VmdcPayload).ViewId == MonitorInfoResponse?.DetachedViewId);
        }

        public override void ExecuteOverlayNotificationCommand(bool? obj)
        {
            // do nothing
        }

        public override void NotifyVmdcState(bool cascade = false)
        {
            // The cascade argument is ignored; every call reports Disabled through the VmdcState
            // overload.
            NotifyVmdcState(VmdcState.Disabled);
        }

        public void LoadVmdcLayout()
        {
            // The monitor's Id is used both as the target and as the requester; both ids and the
            // view id are null when MonitorInfoResponse is null.
            var message = new VmdcMessage
            {
                CommandType = CommandType.Request,
                VmdcCommand = VmdcCommands.LayoutStatus,
                VmdcPayload = new VmdcStatusRequestPayload(MonitorInfoResponse?.DetachedViewId)
                { Id = MonitorInfoResponse?.Id, RequesterId = MonitorInfoResponse?.Id }
            };
            _vmdcMonitoringService.Notify(message);
        }

        public override void HandleMaximized(bool? isMaximized)
        {
            //do nothing
        }

        public async Task LoadVmdcMonitor()
        {
            // Without monitor info there is no detached view id to request against, so nothing is
            // loaded.
            if (MonitorInfoResponse == null) return;

            //Call the Service to get the Monitors avaialble.
            await _vmdcMonitoringService.LoadResources();
            // Read only after LoadResources has been awaited.
            var resources = _vmdcMonitoringService.VmdcParticipants;
            // One payload object is shared by every resource's state request in the loop.
            var vmdcStatusRequestPayload = new VmdcStatusRequestPayload(MonitorInfoResponse.DetachedViewId) { RequesterId = MonitorInfoResponse?.Id };

            for (int j = 0; j < resources.Count; j++)
            {
                var resource = resources[j];
                var vmdcResourceVm = VmdcResourceVm.GetResourceVm(resource, _resourceService);

                vmdcResourceVm.MonitorInfoResponse = MonitorInfoResponse;
                // Underscores become spaces, so "Wall_Left" shows as "Wall Left".
                vmdcResourceVm.DisplayName = resource.MonitorName.Replace("_", " "); ;

                // The tile is added to the grid before its state is requested.
                this.GridVm.ProcessResource(vmdcResourceVm);
                vmdcResourceVm.RequestResourceState(vmdcStatusRequestPayload);
            }

            // The Disabled state is pushed only when this tab is active.
            if (this.IsActive)
            {
                NotifyVmdcState(VmdcState.Disabled);
            }
        }

        protected override void Layout_OnSelection(object sender, GridVm e)
        {
            // The layout id is the template key of the grid passed in, and the target is the
            // grid's selected resource. The dialog is hidden even when no VMDC resource is
            // selected and no message is sent.
            if (this.GridVm.GetSelectedResource() is VmdcResourceVm resource)
            {
                var message = new VmdcMessage
                {
                    CommandType = CommandType.Command,
                    VmdcCommand = VmdcCommands.ChangeLayout,
                    VmdcPayload = new VmdcChangeLayoutPayload
                    {
                        LayoutId = e?.TemplateKey,
                        GridId = resource.Index,
                        Id = resource.Id,
                        ViewId = resource.ViewId
                    }
                };
                _vmdcMonitoringService.Notify(message);
            }

            HideDialog();
        }

        public override void NotifyCurrentState()
        {
            NotifyVmdcState();
        }

        public override void HandleVmdcMessages(VmdcMessage vmdcMessage)
        {
            GridVm.HandleVmdcNotifications(vmdcMessage);
        }

        #region Commands
        protected override bool CanExecuteChangeLayout()
        {
            // A layout change is allowed only on a Live selection, the same rule the stop command
            // uses.
            return SelectedVmdcResourceVm != null && SelectedVmdcResourceVm.VmdcState == VmdcState.Live;
        }

        public ICommand SelectCommand => _selectCommand ?? (_selectCommand = new DelegateCommand<object>(ExecuteSelectCommand));
        private void ExecuteSelectCommand(object resourceVm)
        {
            if (resourceVm is VmdcResourceVm vmdcResourceVm)
            {
                // The grid's selection and this property are set together; Layout_OnSelection and
                // ExecuteStopCommand read the grid's selection, not this property.
                GridVm.SelectResource(vmdcResourceVm);
                SelectedVmdcResourceVm = vmdcResourceVm;
            }
        }
        public VmdcResourceVm SelectedVmdcResourceVm
        {
            get
            {
                return _selectedVmdcResourceVm;
            }
            set
            {
                // The callback runs only when the value actually changes, re-evaluating both
                // commands' Live checks. A later state change on the same resource does not
                // refresh them from here.
                SetProperty(ref _selectedVmdcResourceVm, value, () =>
                {
                    ChangeLayout.RaiseCanExecuteChanged();
                    StopCommand.RaiseCanExecuteChanged();
                }, nameof(SelectedVmdcResourceVm));
            }
        }

        public DelegateCommand<object> StopCommand
        {
            get
            {
                // Created once on first access, with CanExecuteStopCommand guarding execution.
                return _stopCommand ?? (_stopCommand = new DelegateCommand<object>(ExecuteStopCommand, CanExecuteStopCommand));
            }
        }

        private bool CanExecuteStopCommand(object arg)
        {
            return SelectedVmdcResourceVm != null && SelectedVmdcResourceVm.VmdcState == VmdcState.Live;
        }

        private void ExecuteStopCommand(object resourceVm)
        {
            // The argument is ignored; the LayoutStop target comes from the grid's selected
            // resource, identified by its grid index, view id and id.
            if (this.GridVm.GetSelectedResource() is VmdcResourceVm resource)
            {
                var message = new VmdcMessage
                {
                    CommandType = CommandType.Command,
                    VmdcCommand = VmdcCommands.LayoutStop,
                    VmdcPayload = new VmdcStopAllPayload
                    {
                        GridId = resource.Index,
                        ViewId = resource.ViewId,
                        Id = resource.Id
                    }
                };
                _vmdcMonitoringService.Notify(message);
            }
        }
        #endregion

        public override void Dispose()
        {
            // The flag is set first, so repeated Dispose calls do nothing.
            if (!this.IsDisposed)
            {
                this.IsDisposed = true;
                base.Dispose();
                _disposable?.Dispose();
                // The close event is published once per instance, after the message subscription
                // has been ended.
                _eventAggregator.GetEvent<VmdcViewEvent>().Publish(VmdcViewActions.Close);
            }
        }
    }
}

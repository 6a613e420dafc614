/*
 * Holds the editable detail of one selected internet gateway and its live connection status.
 * LoadModel copies Name, IpAddress, Port and Secured from a GatewayItemVm, records them as
 * change-tracking baselines, and calls Activate to subscribe to resource events for that gateway's
 * Id. Those events arrive on the UI dispatcher and set Status and StatusMessage. Status decides
 * whether the remote settings dialog can be opened. When that dialog closes after a successful
 * save, the model is reloaded. GetModel turns the edited fields into a GatewaySaveModel, and the
 * Save and Cancel commands are supplied by the caller.
 */
using Prism.Commands;
using System;
using System.Reactive.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Helpers;

namespace Dravavik.Configuration.ViewModels.SystemSettings.InternetGateway
{
    public class InternetGatewayConfigDetailVm : ChangeNotifier
    {

        // Services
        private readonly IInternetGatewayService _gatewayService;
        private readonly IResourceNotificationService _resourceNotificationService;


        // View models
        public InternetGatewayRemoteSettingsDialogVm InternetGatewayRemoteSettingsDialogVm { get; set; }


        // Dialog
        private DialogVm? _dialogVm;
        /// <summary>
        /// Holds the current event subscription. Activate replaces it, and Cleanup and Dispose
        /// release it.
        /// </summary>
        private IDisposable? _disposable;

        private bool _multipleSelected = false;

        /// <summary>
        /// This is the item the fields were copied from. GetModel reads the endpoint version from
        /// its GatewayModel.
        /// </summary>
        private GatewayItemVm _gatewayItemVm;

        private bool _status;
        private string? _statusMessage;
        private string? _name;
        private string? _ipAddress;
        private int _port;
        private bool _secured;

        private DelegateCommand _showInternetGatewayRemoteSettingDialogCommand;

        public InternetGatewayConfigDetailVm(IResourceNotificationService resourceNotificationService,
            IInternetGatewayService gatewayService,
            ICommand cmdSave,
            ICommand cmdCancel)
        {
            _resourceNotificationService = resourceNotificationService;
            _gatewayService = gatewayService;
            SaveCommand = cmdSave;
            CancelCommand = cmdCancel;
            // The remote settings dialog shares this gateway service and is built once, so it is
            // reused for every selected gateway.
            InternetGatewayRemoteSettingsDialogVm = new InternetGatewayRemoteSettingsDialogVm(_gatewayService);

            TrackErrors = true;

            // Create Dialog
            _dialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 350,
                Height = 300,
                Content = InternetGatewayRemoteSettingsDialogVm,
                ShowHeader = true,
                Header = _localeService.GetLocaleString("change_settings_proxy"),
                CancelCommand = new DelegateCommand(() => { HideDialog(_dialogVm!); }),
                ShowActionButtons = false
            };

            // The dialog calls CloseCommand with a bool that says whether its settings were saved.
            // The property being read builds a new DelegateCommand on each read, so this stores
            // one instance.
            InternetGatewayRemoteSettingsDialogVm.CloseCommand = _closeUpdateRemoteSettingsDialogComamnd;
        }

        /// <summary>
        /// Releases the subscription and clears change tracking here and in the dialog. Unlike
        /// Dispose, it leaves the object ready for a later LoadModel.
        /// </summary>
        internal void Cleanup()
        {
            _disposable?.Dispose();

            InternetGatewayRemoteSettingsDialogVm.CleanUp();
            ClearRegistries();
            ResetChangeStatus();
        }

        public override void Dispose()
        {
            _disposable?.Dispose();
            InternetGatewayRemoteSettingsDialogVm.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Tracking is cleared before any field is assigned, so the assignments below do not count
        /// as user edits. A null item returns right after that, keeping the previous field values
        /// and subscription.
        /// </summary>
        public void LoadModel(GatewayItemVm selectedItem)
        {
            ClearRegistries();
            ResetChangeStatus();

            GatewayItemVm = selectedItem;

            if (GatewayItemVm == null)
            {
                return;
            }
            // Id must be set before Activate, because the event subscription is keyed by it.
            Id = GatewayItemVm.Id;

            Name = GatewayItemVm.Name;
            IpAddress = GatewayItemVm.IpAddress;
            Port = GatewayItemVm.Port;
            Secured = GatewayItemVm.Secured;
            // Baselines are taken after the loaded values are in place. Assigning IpAddress above
            // has already run IP validation.
            RegisterProp();

            Activate();
        }

        public void Activate()
        {
            // The old subscription is disposed first, so only events for the currently loaded
            // gateway are handled.
            _disposable?.Dispose();
            // Only InternetGateway-sourced events pass the filter. ObserveOn moves handling to the
            // WPF dispatcher, so the bound Status and StatusMessage change on the UI thread.
            _disposable = _resourceNotificationService.SubscribeInternetGatewayEvents(Id)
                .Where(t=>t.SourceType==SourceType.InternetGateway)
                .ObserveOn(global::System.Windows.Application.Current.Dispatcher)
                .Subscribe(DeviceEventReceived);
        }

        /// <summary>
        /// Null events are ignored. Status is true only for ConnectedMaster, which clears the
        /// message. Disconnected shows the "offline" text. UnknownVersion shows a default text,
        /// replaced by the first ExtraData value when present, which is used as a locale key. Any
        /// other state sets Status false and leaves the old message.
        /// </summary>
        private void DeviceEventReceived(Dravavik.Common.Models.Notifications.SystemEvent deviceEvent)
        {
            if (deviceEvent != null)
            {
                Status = deviceEvent.EventState == Dravavik.Common.Models.Enums.EventState.ConnectedMaster;

                if (Status)
                {
                    StatusMessage = string.Empty;
                }
                else if (deviceEvent.EventState == Dravavik.Common.Models.Enums.EventState.Disconnected)
                {
                    StatusMessage = _localeService.GetLocaleString("offline");
                }
                else if (deviceEvent.EventState == Dravavik.Common.Models.Enums.EventState.UnknownVersion)
                {
                    StatusMessage = _localeService.GetLocaleString("report_online_status");
                    var statusMsg = deviceEvent.ExtraData?.FirstOrDefault();
                    if (statusMsg != null)
                    {
                        StatusMessage = _localeService.GetLocaleString(statusMsg.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Each local captures the loaded value, and its lambda reports a change while the current
        /// value differs. For example, with Port loaded as 443, editing it to 8443 marks Port
        /// changed, and setting it back to 443 clears it.
        /// </summary>
        private void RegisterProp()
        {
            var name = Name;
            RegisterProp("Name", () => name != Name);
            var ip = IpAddress;
            RegisterProp("IpAddress", () => ip != IpAddress);
            var port = Port;
            RegisterProp("Port", () => port != Port);
            var sec = Secured;
            RegisterProp("Secured", () => sec != Secured);
        }

        /// <summary>
        /// The endpoint Version is taken from the loaded item's GatewayModel, falling back to the
        /// type's default when EndPoint is null. GatewayItemVm must therefore have been loaded with
        /// a real item.
        /// </summary>
        public GatewaySaveModel GetModel()
        {
            var ret = new GatewaySaveModel
            {
                EndPoint = new Dravavik.Common.Models.EndPoint
                {
                    Host = IpAddress,
                    Port = Port,
                    Secured = Secured,
                    Version = GatewayItemVm.GatewayModel.EndPoint?.Version ?? default
                },
                Name = Name
            };
            return ret;
        }

        #region Properties

        public bool MultipleSelected
        {
            get => _multipleSelected;
            set => SetProperty(ref _multipleSelected, value, nameof(MultipleSelected));
        }

        public GatewayItemVm GatewayItemVm
        {
            get => _gatewayItemVm;
            set => SetProperty(ref _gatewayItemVm, value, nameof(GatewayItemVm));
        }
        /// <summary>
        /// A plain auto-property with no change notification. It only keys the subscription and the
        /// remote settings load.
        /// </summary>
        public Guid Id { get; set; }

        public bool Status
        {
            get => _status;
            set => SetProperty(ref _status, value, nameof(Status));
        }

        public string? StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value, nameof(StatusMessage));
        }

        public string? Name
        {
            get => _name;
            set => SetProperty(ref _name, value, nameof(Name));
        }

        public string? IpAddress
        {
            get => _ipAddress;
            set
            {
                SetProperty(ref _ipAddress, value, nameof(IpAddress));
                // Validation runs on every assignment, including the one made by LoadModel.
                ValidateErrors();
            }
        }

        private void ValidateErrors()
        {
            // Flags an error whenever IpAddress fails the IsValidIpAddress check.
            SetError(!IpAddress.IsValidIpAddress());
        }

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value, nameof(Port));
        }

        public bool Secured
        {
            get => _secured;
            set => SetProperty(ref _secured, value, nameof(Secured));
        }

        public ICommand CancelCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Created lazily. It can execute only while Status is true and is re-queried when Status
        /// changes, so the dialog opens only for a gateway reporting ConnectedMaster.
        /// </summary>
        public DelegateCommand ShowInternetGatewayRemoteSettingDialogCommand => _showInternetGatewayRemoteSettingDialogCommand ??= new DelegateCommand(ShowInternetGatwayRemoteSettingDialog, () => Status).ObservesProperty(() => Status);

        private async void ShowInternetGatwayRemoteSettingDialog()
        {
            // The gateway's current ports are fetched before the dialog is shown, so it never
            // appears with stale values.
            await InternetGatewayRemoteSettingsDialogVm.LoadModel(Id);
            ShowDialog(_dialogVm!);
        }

        private ICommand _closeUpdateRemoteSettingsDialogComamnd => new DelegateCommand<bool?>(CloseUpdateRemoteSettingsDialog);
        private void CloseUpdateRemoteSettingsDialog(bool? canReload)
        {
            HideDialog(_dialogVm!);
            // Only an explicit true reloads. A null or false result just hides the dialog.
            if (canReload == true)
            {
                LoadModel(GatewayItemVm!);
            }
        }

        #endregion
    }
}

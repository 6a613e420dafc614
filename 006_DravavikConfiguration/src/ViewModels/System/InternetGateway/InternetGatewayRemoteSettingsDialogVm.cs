/*
 * Edits the HTTP, HTTPS and RTSP streaming ports of one gateway's remote settings. LoadModel
 * fetches the settings by id, copies the three ports and registers them as baselines. SaveCommand
 * is enabled only while a port differs from its baseline. It builds a GatewaySetting from the
 * ports plus fields kept from the fetched settings, sends the update, and passes the result to
 * CloseCommand.
 */
using Prism.Commands;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.SystemSettings.InternetGateway
{
    public class InternetGatewayRemoteSettingsDialogVm : ChangeNotifier
    {
        private readonly IInternetGatewayService _gatewayService;
        // Models
        private GatewaySetting _gatewaySetting;

        private Guid _gatewayId;
        /// <summary>
        /// If a load returns null settings, the ports keep whatever they held, which at first is
        /// these defaults.
        /// </summary>
        private int _httpPort = 9080;
        private int _httpsPort = 9443;
        private int _streamingPort = 9081;

        public InternetGatewayRemoteSettingsDialogVm(IInternetGatewayService gatewayService)
        {
            _gatewayService = gatewayService;
        }

        public async Task LoadModel(Guid id)
        {
            _gatewayId = id;
            _gatewaySetting = await _gatewayService.RetrieveGatewaySettings(_gatewayId);
            if (_gatewaySetting is not null)
            {
                HttpPort = _gatewaySetting.Http.Port;
                HttpsPort = _gatewaySetting.Https.Port;
                StreamingPort = _gatewaySetting.Streaming.Rtsp.Port;
            }
            // Baselines are registered even when nothing was fetched, so whatever ports are shown
            // count as unchanged.
            RegisterProp();
        }


        /// <summary>
        /// When no settings were fetched, CertificateIssuedTo becomes null,
        /// UseSelfSignedCertificate false and Mode its default.
        /// </summary>
        internal GatewaySetting GetModel()
        {
            var model = new GatewaySetting()
            {
                Http = new Protocol
                {
                    Port = HttpPort,
                },
                Https = new Https
                {
                    CertificateIssuedTo = _gatewaySetting?.Https?.CertificateIssuedTo,
                    Port = HttpsPort,
                    UseSelfSignedCertificate = _gatewaySetting?.Https?.UseSelfSignedCertificate ?? false
                },
                Streaming = new Streaming
                {
                    Rtsp = new Protocol
                    {
                        Port = StreamingPort,
                    }
                },
                Mode = _gatewaySetting?.Mode ?? default
            };

            return model;
        }

        public int HttpPort
        {
            get => _httpPort;
            set => SetProperty(ref _httpPort, value, nameof(HttpPort));
        }

        public int HttpsPort
        {
            get => _httpsPort;
            set => SetProperty(ref _httpsPort, value, nameof(HttpsPort));
        }

        public int StreamingPort
        {
            get => _streamingPort;
            set => SetProperty(ref _streamingPort, value, nameof(StreamingPort));
        }

        public ICommand? CloseCommand { get; set; }

        DelegateCommand? _saveCommand;
        /// <summary>
        /// IsDirty drives CanExecute, so saving is possible only after a port has been changed.
        /// </summary>
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(AddInternetGateway).ObservesCanExecute(() => this.IsDirty));

        /// <summary>
        /// Change status is reset only on success, so a failed update leaves the edits dirty.
        /// CloseCommand always receives the result, and the detail view model reloads only on true.
        /// </summary>
        private async void AddInternetGateway()
        {
            ShowProgressSpinner();
            
            var updatedGatewaySetting = GetModel();
            bool isUpdated = await _gatewayService.UpdateInternetGatewayRemoteSetting(_gatewayId, updatedGatewaySetting);
            HideProgressSpinner();
            if(isUpdated)
                ResetChangeStatus();
            CloseCommand?.Execute(isUpdated);
        }

        /// <summary>
        /// For example, with HttpPort loaded as 9080, changing it to 8080 makes the dialog dirty,
        /// and changing it back makes it clean again.
        /// </summary>
        private void RegisterProp()
        {
            var httpPort = HttpPort;
            RegisterProp("HttpPort", () => httpPort != HttpPort);
            var httpsPort = HttpsPort;
            RegisterProp("HttpsPort", () => httpsPort != HttpsPort);
            var streamingPort = StreamingPort;
            RegisterProp("StreamingPort", () => streamingPort != StreamingPort);
        }

        /// <summary>
        /// Drops the port registrations and their change state so the next LoadModel starts fresh.
        /// </summary>
        internal void CleanUp()
        {
            ClearRegistries();
            ResetChangeStatus();
        }
    }
}

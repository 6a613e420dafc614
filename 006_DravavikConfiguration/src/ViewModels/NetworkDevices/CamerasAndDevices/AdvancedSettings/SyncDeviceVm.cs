using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
    /// <summary>
    /// Asks the server to synchronize the device's data now. It holds no setting, so it never has
    /// unsaved changes.
    /// </summary>
    public class SyncDeviceVm : SettingBaseVm
    {
        private readonly ICameraAndDeviceService _cameraAndDeviceService;
        private Guid _deviceId;
        private bool? _isSynced;
        private ICommand _syncCommand;

        public SyncDeviceVm(ICameraAndDeviceService cameraAndDeviceService)
        {
            _cameraAndDeviceService = cameraAndDeviceService;
            Header = "Sync Device";
        }

        /// <summary>
        /// The answer of the last sync request; null before one was sent.
        /// </summary>
        public bool? IsSynced
        {
            get => _isSynced;
            set => SetProperty(ref _isSynced, value);
        }

        public ICommand SyncCommand => _syncCommand ??= new DelegateCommand(async () => IsSynced = await _cameraAndDeviceService.SyncDevice(_deviceId));

        public override void Load(UpdateDeivceReqModel deviceModel)
        {
            _deviceId = deviceModel.Id;
            IsSynced = null;
        }

        public override void Save()
        {
        }

        public override void Reset()
        {
        }
    }
}

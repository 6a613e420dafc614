/*
 * Offers every EventModes value and the device's current mode, read from the server on each load
 * or reset, and marks the page changed when the chosen mode differs from it; a successful save
 * takes the chosen mode as the loaded one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
    /// <summary>
    /// How the server subscribes to the device's events (the device's event mode).
    /// </summary>
    public class EventSubscriptionVm : SettingBaseVm
    {
        private readonly ICameraAndDeviceService _cameraAndDeviceService;
        private Guid _deviceId;
        private EventModes _loadedMode;
        private EventModes _selectedMode;

        public EventSubscriptionVm(ICameraAndDeviceService cameraAndDeviceService)
        {
            _cameraAndDeviceService = cameraAndDeviceService;
            Header = "Event Subscription";
            RegisterProp(nameof(SelectedMode), () => SelectedMode != _loadedMode);
        }

        public List<EventModes> Modes { get; } = Enum.GetValues<EventModes>().ToList();

        public EventModes SelectedMode
        {
            get => _selectedMode;
            set => SetProperty(ref _selectedMode, value);
        }

        public override void Load(UpdateDeivceReqModel deviceModel)
        {
            _deviceId = deviceModel.Id;
            Reset();
        }

        public override async void Save()
        {
            if (await _cameraAndDeviceService.SetDeviceEventModes(_deviceId, new DeviceEventModes { Mode = SelectedMode }))
            {
                // On failure the loaded mode stays, so the page stays changed.
                _loadedMode = SelectedMode;
                ResetChangeStatus();
            }
        }

        public override async void Reset()
        {
            // A null reply falls back to PullPointIfAvailable. Reset returns before this fetch
            // ends, so the mode and change status update only once the reply arrives.
            _loadedMode = (await _cameraAndDeviceService.GetDeviceEventModes(_deviceId))?.Mode ?? EventModes.PullPointIfAvailable;
            SelectedMode = _loadedMode;
            ResetChangeStatus();
        }
    }
}

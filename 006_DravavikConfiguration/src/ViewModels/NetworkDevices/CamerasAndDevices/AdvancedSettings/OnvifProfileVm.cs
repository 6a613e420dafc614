/*
 * Shows and saves the ONVIF profile the server should prefer for one device. Load stores the
 * device id and calls Reset. Reset fetches the supported profiles and the current preferred
 * profile from the device service, and selects that profile. The registered change check compares
 * SelectedProfile with _loadedProfile, so the section counts as changed only while the selection
 * differs from the last loaded or saved profile. Save sends the selection. On success it moves
 * _loadedProfile to that selection and clears the change status; on failure it keeps both and
 * shows the server's message.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
    /// <summary>
    /// The ONVIF profile the server prefers for the device, chosen among those the device supports.
    /// </summary>
    public class OnvifProfileVm : SettingBaseVm
    {
        private readonly ICameraAndDeviceService _cameraAndDeviceService;
        private Guid _deviceId;
        /// <summary>
        /// The baseline the change check compares against; it is set only in Reset and after a
        /// successful Save.
        /// </summary>
        private ServiceVersion _loadedProfile;
        private ServiceVersion _selectedProfile;
        private List<ServiceVersion> _supportedProfiles;
        private string _errorMessage;

        public OnvifProfileVm(ICameraAndDeviceService cameraAndDeviceService)
        {
            _cameraAndDeviceService = cameraAndDeviceService;
            Header = "ONVIF Profile";
            RegisterProp(nameof(SelectedProfile), () => SelectedProfile != _loadedProfile);
        }

        public List<ServiceVersion> SupportedProfiles
        {
            get => _supportedProfiles;
            set => SetProperty(ref _supportedProfiles, value);
        }

        public ServiceVersion SelectedProfile
        {
            get => _selectedProfile;
            set => SetProperty(ref _selectedProfile, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public override void Load(UpdateDeivceReqModel deviceModel)
        {
            _deviceId = deviceModel.Id;
            Reset();
        }

        /// <summary>
        /// The server answers null when the profile was taken; otherwise its message is shown.
        /// </summary>
        public override async void Save()
        {
            var error = await _cameraAndDeviceService.SetPreferredOnvifProfile(_deviceId, new OnvifVersion { PreferredServiceVersion = SelectedProfile });
            ErrorMessage = error?.Message;
            if (error == null)
            {
                _loadedProfile = SelectedProfile;
                ResetChangeStatus();
            }
        }

        public override async void Reset()
        {
            ErrorMessage = null;
            // A null answer leaves SupportedProfiles null rather than empty.
            SupportedProfiles = (await _cameraAndDeviceService.GetSupportedOnvifProfiles(_deviceId))?.ServiceVersions;
            // With no answer, the baseline falls back to ServiceVersion.None, so a device without
            // a preferred profile starts with None selected and no change.
            _loadedProfile = (await _cameraAndDeviceService.GetPreferredOnvifProfile(_deviceId))?.PreferredServiceVersion ?? ServiceVersion.None;
            SelectedProfile = _loadedProfile;
            // Clearing the change status after SelectedProfile is set keeps this reload from
            // counting as an edit.
            ResetChangeStatus();
        }
    }
}

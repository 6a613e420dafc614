/*
 * Edits the user name and a new password for one device: the page counts as changed when the name
 * differs from the loaded one or any password is typed, and a successful save takes the sent name
 * as the loaded one and clears the password field.
 */
using System;
using System.Text;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
    /// <summary>
    /// The login the server uses for the device. A typed password is sent in Basic form, as the
    /// details pane sends it.
    /// </summary>
    public class CredentialsVm : SettingBaseVm
    {
        private readonly ICameraAndDeviceService _cameraAndDeviceService;
        private Guid _deviceId;
        private string _loadedUserName;
        private string _userName;
        private string _password;

        public CredentialsVm(ICameraAndDeviceService cameraAndDeviceService)
        {
            _cameraAndDeviceService = cameraAndDeviceService;
            Header = "Credentials";
            RegisterProp(nameof(UserName), () => UserName != _loadedUserName);
            RegisterProp(nameof(Password), () => !string.IsNullOrEmpty(Password));
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public override void Load(UpdateDeivceReqModel deviceModel)
        {
            _deviceId = deviceModel.Id;
            // A device without credentials loads a null user name.
            _loadedUserName = deviceModel.Credentials?.Username;
            Reset();
        }

        public override async void Save()
        {
            // For example, user "ab" and password "c" encode "ab:c" as UTF-8 and send "Basic
            // YWI6Yw==".
            var credentials = new Credentials
            {
                Username = UserName,
                Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password))
            };
            // On failure nothing is reset, so the edits stay and the page stays changed.
            if (await _cameraAndDeviceService.ChangeCredentials(_deviceId, new ChangeCredentialReqModel { Credentials = credentials }))
            {
                _loadedUserName = UserName;
                Reset();
            }
        }

        public override void Reset()
        {
            UserName = _loadedUserName;
            // The password is not loaded back, so after a reset the field is empty and counts as
            // unchanged.
            Password = string.Empty;
            ResetChangeStatus();
        }
    }
}

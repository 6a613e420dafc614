/*
 * Edits the auto-login credentials and the return-to-last-display choice for the local client.
 * Init loads them from LocalSettings and Save writes them back. The snapshot comparison never
 * looks at the password text. Instead a passwordChanged flag stands in for it; every Password
 * assignment sets the flag, and Init, Save and Reset clear it. IsDirty also requires a complete
 * entry. Availability follows the user-settings authorization flag.
 */
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using Newtonsoft.Json;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class AutoLoginSettingsVm : SettingsVmBase
    {
        private string _userName;
        private string _password;
        private bool _isReturnToLastDisplay;
        private bool _isAllowAutoLogin;

        public AutoLoginSettingsVm()
        {
            SubscribeLocaleChange();

            Order = 8;
            Header = "auto_login";
            IconKey = IconKeys.AutoLogin;
            Help = "Configure user credentials that will be used to auto log in to Dravavik when browsed to it\nThis option can be disabled by user authorization.";
            GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        /// <summary>
        /// Ignores the emitted value and re-reads AllowUserSettings on each emission.
        /// </summary>
        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowUserSettings;
        }

        [JsonProperty]
        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        [JsonProperty]
        public string Password
        {
            get => _password;
            // Every assignment marks the password as changed, even one that repeats the stored
            // text. Code that loads or restores the password must therefore clear the flag
            // afterwards.
            set
            {
                SetProperty(ref _password, value);
                passwordChanged = true;
                RaisePropertyChanged(nameof(passwordChanged));
            }
        }

        private bool passwordChanged { get; set; }

        [JsonProperty]
        public bool IsReturnToLastDisplay
        {
            get => _isReturnToLastDisplay;
            set => SetProperty(ref _isReturnToLastDisplay, value);
        }

        [JsonProperty]
        public bool IsAllowAutoLogin
        {
            get => _isAllowAutoLogin;
            set => SetProperty(ref _isAllowAutoLogin, value);
        }

        public override void Init(UserSettingsModel userSettings)
        {
            if (userSettings?.LocalSettings != null)
            {
                UserName = userSettings.LocalSettings.UserName;
                Password = userSettings.LocalSettings.Password;
                IsAllowAutoLogin = userSettings.LocalSettings.AutoLogin;
                IsReturnToLastDisplay = userSettings.LocalSettings.ReturnToLastDisplay;
                // Loading the stored password went through the setter and set the flag; clearing
                // it here makes a freshly loaded tab compare clean.
                passwordChanged = false;
                RaisePropertyChanged(nameof(passwordChanged));
            }

            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            Cloned = JsonConvert.DeserializeObject<AutoLoginSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            if (userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }

            userSettingsService.UserSettings.LocalSettings.ReturnToLastDisplay = IsReturnToLastDisplay;
            userSettingsService.UserSettings.LocalSettings.AutoLogin = IsAllowAutoLogin;
            // With auto-login off, the credentials are cleared in the view model and also in the
            // stored settings, not kept.
            if (!IsAllowAutoLogin)
            {
                UserName = null;
                Password = null;
            }

            userSettingsService.UserSettings.LocalSettings.UserName = UserName;
            userSettingsService.UserSettings.LocalSettings.Password = Password;
            // Clearing the credentials to null went through the Password setter, so the flag is
            // reset only after the values are stored.
            passwordChanged = false;
            RaisePropertyChanged(nameof(passwordChanged));
        }

        private bool ValidateState()
        {
            // Example: auto-login on, user name set and password empty gives false, so IsDirty
            // stays false until the entry is complete.
            return !IsAllowAutoLogin || IsAllowAutoLogin && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
        }

        public override void Reset()
        {
            var cloned = Cloned as AutoLoginSettingsVm;
            UserName = cloned.UserName;
            Password = cloned.Password;
            IsReturnToLastDisplay = cloned.IsReturnToLastDisplay;
            IsAllowAutoLogin = cloned.IsAllowAutoLogin;
            // Restoring Password flagged it as changed; this undoes that so the restored state
            // compares clean.
            passwordChanged = false;
        }

        public override bool IsDirty => ValidateState() && !Equals(Cloned as AutoLoginSettingsVm);

        public bool Equals(AutoLoginSettingsVm other)
        {
            if (other == null) return true;

            // The password text is not compared; the passwordChanged flag decides that part
            // instead.
            return UserName == other.UserName &&
                   !passwordChanged &&
                   IsReturnToLastDisplay == other.IsReturnToLastDisplay &&
                   IsAllowAutoLogin == other.IsAllowAutoLogin;
        }
    }
}

/*
 * Backs the password page of the user settings dialog, with fields for the current password, the
 * new password and the repeated new password. Each password setter marks the page as edited, and
 * the two new-password setters also refresh the mismatch flag shown to the user. Save stores a
 * change-password request in the user settings and subscribes to the service's result stream. That
 * reply either clears the form or shows an error.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Prism.Ioc;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class UserPasswordSettingsVm : SettingsVmBase
    {
        private string _currentPassword;
        private string _newPassword;
        private string _verifyNewPassword;

        public UserPasswordSettingsVm()
        {
            SubscribeLocaleChange();
            Order = 6;
            IconKey = IconKeys.Credentials;
            Help = "Change the log in password for the current user";
            Header = "user_password";
        }

        public string CurrentPassword
        {
            get => _currentPassword;
            set
            {
                SetProperty(ref _currentPassword, value);
                _passwordChanged = true;
                Status = null;
                RaisePropertyChanged(Status);
            }
        }

        public string UserName { get; set; }

        public string NewPassword
        {
            get => _newPassword;
            set
            {
                SetProperty(ref _newPassword, value);
                ValidatePasswordsMatch();
                _passwordChanged = true;
            }
        }

        public string VerifyNewPassword
        {
            get => _verifyNewPassword;
            set
            {
                SetProperty(ref _verifyNewPassword, value);
                ValidatePasswordsMatch();
                _passwordChanged = true;
            }
        }
        
        private string _status;
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
        
        private bool _isValidationError;
        public bool IsValidationError
        {
            get => _isValidationError;
            set => SetProperty(ref _isValidationError, value);
        }

        /// <summary>
        /// Every password setter sets this flag, and Init, Save and Reset clear it; Equals reports
        /// a change only while it is set.
        /// </summary>
        private bool _passwordChanged;
        
        private void ValidatePasswordsMatch()
        {
            // Two empty fields are not an error, so a blank form shows no warning.
            if (string.IsNullOrEmpty(NewPassword) && string.IsNullOrEmpty(VerifyNewPassword))
            {
                IsValidationError = false;
                return;
            }

            // Otherwise an empty new password or any ordinal mismatch is an error: New "abc" with
            // Verify "ab" sets the flag, and Verify "abc" clears it.
            IsValidationError = string.IsNullOrEmpty(NewPassword) || !NewPassword.Equals(VerifyNewPassword) || (string.IsNullOrEmpty(NewPassword) && string.IsNullOrEmpty(VerifyNewPassword));
        }


        public override void Init(UserSettingsModel userSettings)
        {
            CurrentPassword = "";
            NewPassword = "";
            VerifyNewPassword = "";
            // The setters above set the flag, so it is cleared again to leave a freshly loaded
            // page unedited.
            _passwordChanged = false;
            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            Cloned = JsonConvert.DeserializeObject<UserPasswordSettingsVm>(JsonConvert.SerializeObject(this));
        }

        private IDisposable passSubscribed;
        public override void Save(Common.Contracts.IUserSettingsService userSettingsService)
        {
            Status = null;
            // The handler applies the first status it receives and then disposes the subscription.
            passSubscribed = userSettingsService.PassowrdSettingsStream.Subscribe(v =>
           {
               SetStatus(v);
               passSubscribed?.Dispose();
           });
            // Each credential is the Base64 of the UTF-8 text "user:password"; user "op" with
            // password "x" gives "b3A6eA==".
            var changePassRequest = new ChangePasswordModel()
            {
                NewPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(userSettingsService.UserSettings.UserName + ":" + NewPassword)),
                UserName = userSettingsService.UserSettings.UserName,
                Password = Convert.ToBase64String(Encoding.UTF8.GetBytes(userSettingsService.UserSettings.UserName + ":" + CurrentPassword)),
                VerifyPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(userSettingsService.UserSettings.UserName + ":" + NewPassword)),
            };
            userSettingsService.UserSettings.ChangePasswordModel = changePassRequest;
            // Save only stores the request in the user settings; the outcome arrives later through
            // the stream subscribed above.
            userSettingsService.UserSettings.LocalSettings.PasswordChanged = true;
            _passwordChanged = false;
        }

        private void SetStatus(Common.Models.Enums.Status status)
        {
            switch(status)
            {
                case Common.Models.Enums.Status.Success:
                    // On success the form is cleared, which also clears the edit flag so the page
                    // stops reporting changes.
                    Reset();
                    break;
                case Common.Models.Enums.Status.WrongPassword:
                    Status = "Incorrect Password";
                    break;
                default:
                    Status = status.ToString();
                    break;
                
            }
        }

        public override void Reset()
        {
            Status = null;
            CurrentPassword = "";
            NewPassword = "";
            VerifyNewPassword = "";
            _passwordChanged = false;
        }
        
        private bool ValidatePassword()
        {
            return !String.IsNullOrWhiteSpace(CurrentPassword) && !String.IsNullOrWhiteSpace(NewPassword) && !String.IsNullOrWhiteSpace(VerifyNewPassword) && (NewPassword.Equals(VerifyNewPassword));
        }

        /// <summary>
        /// The page is dirty only when all three fields are non-blank, the new ones match, and a
        /// field was edited since the last load, save or reset. A half-filled form is not dirty, so
        /// Cancel leaves it as it is.
        /// </summary>
        public override bool IsDirty  => ValidatePassword() && !Equals(Cloned as UserPasswordSettingsVm);
        public bool Equals(UserPasswordSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }
            // The other copy's fields are not compared; only this page's edit flag counts.
            return !(_passwordChanged);
        }
    }
}

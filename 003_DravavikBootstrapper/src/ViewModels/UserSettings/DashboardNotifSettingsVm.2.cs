/*
 * Edits which system events appear on the local dashboard. IsAllNotifications is a master switch
 * that pushes its value to the four event flags. The password, failed-login and access-list
 * setters recompute it in turn, and _ignoreSelectionChange stops the two directions from feeding
 * back into each other. Init loads the stored values, a JSON-cloned snapshot backs IsDirty and
 * Reset, and Save writes the master switch and three event flags back. The tab is enabled only
 * while the authorization service allows the dashboard.
 */
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using Newtonsoft.Json;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    public class DashboardNotifSettingsVm : SettingsVmBase
    {
        /// <summary>
        /// Set while one side of the master/event sync is writing the other, so the setter calls
        /// this triggers do not sync back.
        /// </summary>
        private bool _ignoreSelectionChange;
        private bool _isAllNotifications;
        private bool _isPasswordAlert;
        private bool _isFailedLogin;
        private bool _isAccessListViolation;
        private bool _isAutoArchive;

        public DashboardNotifSettingsVm()
        {
            SubscribeLocaleChange();

            Order = 11;
            Header = "dash-notification";
            IconKey = IconKeys.Dashboard;
            Help = "Configure which events will show on dashboard. The listed system events may be turned off so they do not show on the local client dashboard.";
            GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        /// <summary>
        /// The emitted value is ignored; each emission re-reads AllowDashboard from the
        /// authorization service.
        /// </summary>
        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowDashboard;
        }

        [JsonProperty]
        public bool IsAllNotifications
        {
            get => _isAllNotifications;
            set
            {
                // Example: setting this to true raises the guard, so each event setter skips its
                // recompute. All four flags become true with no recursion, and the guard is
                // lowered again at the end.
                SetProperty(ref _isAllNotifications, value);

                if (!_ignoreSelectionChange)
                {
                    _ignoreSelectionChange = true;
                    IsPasswordAlert = value;
                    IsFailedLogin = value;
                    IsAccessListViolation = value;
                    IsAutoArchive = value;
                    _ignoreSelectionChange = false;
                }
            }
        }

        [JsonProperty]
        public bool IsPasswordAlert
        {
            get => _isPasswordAlert;
            set
            {
                SetProperty(ref _isPasswordAlert, value);
                // Keeps the master switch in step when a single event is toggled.
                RaiseAllNotificationsPropertyChanged();
            }
        }

        [JsonProperty]
        public bool IsFailedLogin
        {
            get => _isFailedLogin;
            set
            {
                SetProperty(ref _isFailedLogin, value);
                RaiseAllNotificationsPropertyChanged();
            }
        }

        [JsonProperty]
        public bool IsAccessListViolation
        {
            get => _isAccessListViolation;
            set
            {
                SetProperty(ref _isAccessListViolation, value);
                RaiseAllNotificationsPropertyChanged();
            }
        }

        [JsonProperty]
        public bool IsAutoArchive
        {
            get => _isAutoArchive;
            // This setter does not recompute the master switch, so toggling auto-archive alone
            // leaves IsAllNotifications unchanged.
            set => SetProperty(ref _isAutoArchive, value);
        }

        private void RaiseAllNotificationsPropertyChanged()
        {
            if (!_ignoreSelectionChange)
            {
                _ignoreSelectionChange = true;
                // Only three flags feed the conjunction. Example: password and failed-login true
                // with access-list false gives false.
                IsAllNotifications = IsPasswordAlert && IsFailedLogin && IsAccessListViolation;
                _ignoreSelectionChange = false;
            }
        }

        public override void Init(UserSettingsModel userSettings)
        {
            // Requires a non-null userSettings. The master switch is assigned first because its
            // cascade overwrites every event flag; the individual assignments after it then win.
            // Example: stored all=true and password=false ends with password false and the master
            // switch recomputed to false. IsAutoArchive keeps the value cascaded from the master
            // switch.
            if (userSettings.LocalSettings != null)
            {
                IsAllNotifications = userSettings.LocalSettings.AllNotifications;
                IsPasswordAlert = userSettings.LocalSettings.PasswordAlert;
                IsFailedLogin = userSettings.LocalSettings.FailedLogin;
                IsAccessListViolation = userSettings.LocalSettings.AccessListViolation;
            }

            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            // The opt-in JSON round trip copies only the five JsonProperty values, for comparison
            // and for Reset.
            Cloned = JsonConvert.DeserializeObject<DashboardNotifSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            // Nothing is written unless the service holds LocalSettings.
            if (userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }

            userSettingsService.UserSettings.LocalSettings.AllNotifications = IsAllNotifications;
            userSettingsService.UserSettings.LocalSettings.PasswordAlert = IsPasswordAlert;
            userSettingsService.UserSettings.LocalSettings.FailedLogin = IsFailedLogin;
            userSettingsService.UserSettings.LocalSettings.AccessListViolation = IsAccessListViolation;
        }

        public override void Reset()
        {
            // Init must have set Cloned. The master switch is restored first and the event flags
            // after it, the same order Init relies on.
            var cloned = Cloned as DashboardNotifSettingsVm;
            IsAllNotifications = cloned.IsAllNotifications;
            IsPasswordAlert = cloned.IsPasswordAlert;
            IsFailedLogin = cloned.IsFailedLogin;
            IsAccessListViolation = cloned.IsAccessListViolation;
            IsAutoArchive = cloned.IsAutoArchive;
        }

        /// <summary>
        /// A null or wrong-typed snapshot counts as equal, so IsDirty then reports false.
        /// </summary>
        public override bool IsDirty => !Equals(Cloned as DashboardNotifSettingsVm);

        public bool Equals(DashboardNotifSettingsVm other)
        {
            if (other == null) return true;

            return IsAllNotifications == other.IsAllNotifications &&
                   IsPasswordAlert == other.IsPasswordAlert &&
                   IsFailedLogin == other.IsFailedLogin &&
                   IsAccessListViolation == other.IsAccessListViolation &&
                   IsAutoArchive == other.IsAutoArchive;
        }
    }
}

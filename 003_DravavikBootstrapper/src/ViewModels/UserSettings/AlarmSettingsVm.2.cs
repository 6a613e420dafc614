/*
 * Holds the alarm indication choices for the local client. Init copies them in from LocalSettings
 * and takes a JSON-cloned snapshot, and Save writes them back. Turning the visible-and-audible
 * flag on or off sets auto-dismiss to match, and turning auto-dismiss off also clears switching to
 * the previous view, so one edit can cascade through the setters. IsDirty compares the live values
 * with the snapshot, and Reset copies the snapshot back. The whole tab is enabled only while the
 * authorization service allows user settings.
 */
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using Newtonsoft.Json;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so the clone made in UpdateClonedObject
    /// carries just the five setting values.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AlarmSettingsVm : SettingsVmBase
    {
        private bool _isShowAndSoundAlarmIndications;
        private bool _isAlarmIndicationAutoDismiss;
        private bool _switchToPreviousView;
        private bool _isPlaySoundWithNewEvent;
        /// <summary>
        /// Starts at 2 and keeps that value when Init finds no LocalSettings to copy from.
        /// </summary>
        private int _timer = 2;

        public AlarmSettingsVm()
        {
            SubscribeLocaleChange();

            Order = 9;
            Header = "settings_alarm";
            IconKey = IconKeys.Alarm;
            Help = "Configure how alarm indications(visible and audible) will be shown on the local client computer.\nAccess to this option can disabled by user authorization";
            GetAuthZStream().Subscribe(ValidateAuthZ);
        }

        /// <summary>
        /// The emitted value is ignored; each emission re-reads AllowUserSettings from the
        /// authorization service.
        /// </summary>
        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowUserSettings;
        }

        [JsonProperty]
        public bool IsShowAndSoundAlarmIndications
        {
            get => _isShowAndSoundAlarmIndications;
            // The change callback copies the new value into IsAlarmIndicationAutoDismiss. Turning
            // indications off therefore also turns auto-dismiss off and, through that setter,
            // SwitchToPreviousView.
            set=> SetProperty(ref _isShowAndSoundAlarmIndications, value, () =>
            {
                IsAlarmIndicationAutoDismiss = _isShowAndSoundAlarmIndications;
            });
        }

        [JsonProperty]
        public bool IsAlarmIndicationAutoDismiss
        {
            get => _isAlarmIndicationAutoDismiss;
            // Switching to the previous view depends on auto-dismiss, so clearing auto-dismiss
            // clears it too; setting auto-dismiss to true leaves SwitchToPreviousView as it was.
            set=>SetProperty(ref _isAlarmIndicationAutoDismiss, value, ()=>
            {
                if (!_isAlarmIndicationAutoDismiss)
                {
                    SwitchToPreviousView = false;
                }
            });
        }

        [JsonProperty]
        public bool SwitchToPreviousView
        {
            get => _switchToPreviousView;
            set => SetProperty(ref _switchToPreviousView, value);
        }

        [JsonProperty]
        public bool IsPlaySoundWithNewEvent
        {
            get => _isPlaySoundWithNewEvent;
            set => SetProperty(ref _isPlaySoundWithNewEvent, value);
        }

        [JsonProperty]
        public int Timer
        {
            get => _timer;
            set => SetProperty(ref _timer, value);
        }

        public override void Init(UserSettingsModel userSettings)
        {
            // Order matters here. The first assignment cascades into auto-dismiss and the
            // previous-view flag, so their stored values must be assigned after it. If
            // SwitchToPreviousView were assigned before auto-dismiss, a stored false auto-dismiss
            // would wipe it.
            if (userSettings?.LocalSettings != null)
            {
                IsShowAndSoundAlarmIndications = userSettings.LocalSettings.IsShowAndSoundAlarmIndications;
                IsAlarmIndicationAutoDismiss = userSettings.LocalSettings.IsAlarmIndicationAutoDismiss;
                IsPlaySoundWithNewEvent = userSettings.LocalSettings.IsPlaySoundWithNewEvent;
                SwitchToPreviousView = userSettings.LocalSettings.EnableSwitchToPreviousView;
                Timer = userSettings.LocalSettings.Timer;
            }

            // The snapshot is taken even when there are no LocalSettings, so IsDirty then compares
            // against the defaults.
            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            // A JSON round trip makes an independent copy of the opted-in values, which IsDirty
            // and Reset use.
            Cloned = JsonConvert.DeserializeObject<AlarmSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            // Nothing is written unless the service holds LocalSettings.
            if (userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }

            userSettingsService.UserSettings.LocalSettings.IsShowAndSoundAlarmIndications = IsShowAndSoundAlarmIndications;
            userSettingsService.UserSettings.LocalSettings.IsAlarmIndicationAutoDismiss = IsAlarmIndicationAutoDismiss;
            userSettingsService.UserSettings.LocalSettings.IsPlaySoundWithNewEvent = IsPlaySoundWithNewEvent;
            userSettingsService.UserSettings.LocalSettings.EnableSwitchToPreviousView = SwitchToPreviousView;
            userSettingsService.UserSettings.LocalSettings.Timer = Timer;
        }

        public override void Reset()
        {
            // Init must have run first so that Cloned is set. The assignments keep Init's order,
            // so the cascades from the first two setters cannot overwrite the values restored
            // after them.
            var cloned = Cloned as AlarmSettingsVm;
            IsShowAndSoundAlarmIndications = cloned.IsShowAndSoundAlarmIndications;
            IsAlarmIndicationAutoDismiss = cloned.IsAlarmIndicationAutoDismiss;
            IsPlaySoundWithNewEvent = cloned.IsPlaySoundWithNewEvent;
            SwitchToPreviousView = cloned.SwitchToPreviousView;
            Timer = cloned.Timer;
        }

        /// <summary>
        /// True when any of the five values differs from the snapshot. A missing or wrong-typed
        /// snapshot counts as equal, so the tab then reports clean.
        /// </summary>
        public override bool IsDirty => !Equals(Cloned as AlarmSettingsVm);

        public bool Equals(AlarmSettingsVm other)
        {
            // A null comparand is treated as equal, not as different.
            if (other == null) return true;

            return IsShowAndSoundAlarmIndications == other.IsShowAndSoundAlarmIndications &&
                   IsAlarmIndicationAutoDismiss == other.IsAlarmIndicationAutoDismiss &&
                   IsPlaySoundWithNewEvent == other.IsPlaySoundWithNewEvent &&
                   SwitchToPreviousView == other.SwitchToPreviousView &&
                   Timer == other.Timer;
        }
    }
}

/*
 * Holds the alarm-indication options of the settings dialog, loads them from the local part of a
 * UserSettingsModel and writes them back on Save. Init copies in the stored values and then takes
 * a JSON snapshot into Cloned. Reset restores from that snapshot, and IsDirtyVm compares the live
 * values with it. Three of the flags are linked through their setters, so switching indications
 * off also clears auto dismiss and switching back to the previous view.
 */
using Dravavik.Common.UI.Helpers;
using Newtonsoft.Json;
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
	/// <summary>
	/// Opt-in serialization limits the JSON snapshot in UpdateClonedObject to the five
	/// [JsonProperty] option values.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class AlarmSettingsVm : SettingsVmBase
	{
		private bool _isShowAndSoundAlarmIndications;
		private bool _isAlarmIndicationAutoDismiss;
		private bool _switchToPreviousView;
		private bool _isPlaySoundWithNewEvent;
		/// <summary>
		/// Starts at 2 and keeps that value only until Init receives local settings.
		/// </summary>
		private int _timer = 2;

		public AlarmSettingsVm()
		{
			SubscribeLocaleChange();
			Order = 10;
			Header = "settings_alarm";
            IconKey = IconKeys.Alarm;
			Help = "Configure how alarm indications(visible and audible) will be shown on the local client computer.\nAccess to this option can disabled by user authorization";
			this.GetAuthZStream().Subscribe(this.ValidateAuthZ);
		}
		/// <summary>
		/// IsEnabled follows the authorization service's AllowUserSettings flag each time the
		/// stream emits; the emitted bool itself is not used.
		/// </summary>
		private void ValidateAuthZ(bool state)
		{
			this.IsEnabled = _authZService.AllowUserSettings;
		}

		[JsonProperty()]
		public bool IsShowAndSoundAlarmIndications
		{
			get { return _isShowAndSoundAlarmIndications; }
			set
			{
				// Copies the new value into IsAlarmIndicationAutoDismiss, so switching indications
				// on turns auto dismiss on, and switching them off chains through that setter to
				// clear SwitchToPreviousView.
				SetProperty(ref _isShowAndSoundAlarmIndications, value, () =>
				{
					IsAlarmIndicationAutoDismiss = _isShowAndSoundAlarmIndications;
				});
			}
		}

		[JsonProperty()]
		public bool IsAlarmIndicationAutoDismiss
		{
			get { return _isAlarmIndicationAutoDismiss; }
			set
			{
				// Clearing auto dismiss also clears SwitchToPreviousView; setting it true leaves
				// SwitchToPreviousView as it is.
				SetProperty(ref _isAlarmIndicationAutoDismiss, value, () =>
				{
					if (!_isAlarmIndicationAutoDismiss)
					{
						SwitchToPreviousView = false;
					}
				});
			}
		}

		[JsonProperty()]
		public bool SwitchToPreviousView
		{
			get { return _switchToPreviousView; }
			set { SetProperty(ref _switchToPreviousView, value); }
		}

		[JsonProperty()]
		public bool IsPlaySoundWithNewEvent
		{
			get { return _isPlaySoundWithNewEvent; }
			set { SetProperty(ref _isPlaySoundWithNewEvent, value); }
		}

		[JsonProperty()]
		public int Timer
		{
			get { return _timer; }
			set { SetProperty(ref _timer, value); }
		}

		public override void Init(UserSettingsModel userSettings)
		{
			if (userSettings?.LocalSettings != null)
			{
				// This is assigned first and the following lines overwrite whatever its cascade
				// set, so the stored values win; e.g. stored show true, auto dismiss false,
				// switch-back true ends with auto dismiss false and switch-back true.
				IsShowAndSoundAlarmIndications = userSettings.LocalSettings.IsShowAndSoundAlarmIndications;
				IsAlarmIndicationAutoDismiss = userSettings.LocalSettings.IsAlarmIndicationAutoDismiss;
				IsPlaySoundWithNewEvent = userSettings.LocalSettings.IsPlaySoundWithNewEvent;
				SwitchToPreviousView = userSettings.LocalSettings.EnableSwitchToPreviousView;
				Timer = userSettings.LocalSettings.Timer;
			}
			// The snapshot is taken even when no local settings arrived, so Cloned then holds the
			// current values and the page starts with no changes.
			UpdateClonedObject();
		}

		protected override void UpdateClonedObject()
		{
			Cloned = Newtonsoft.Json.JsonConvert.DeserializeObject<AlarmSettingsVm>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
		}

		public override void Save(IUserSettingsService userSettingsService)
		{
			var localSettings = userSettingsService?.UserSettings?.LocalSettings;
			if (localSettings == null)
			{
				return;
			}
			localSettings.IsShowAndSoundAlarmIndications = this.IsShowAndSoundAlarmIndications;
			localSettings.IsAlarmIndicationAutoDismiss = this.IsAlarmIndicationAutoDismiss;
			localSettings.IsPlaySoundWithNewEvent = IsPlaySoundWithNewEvent;
			localSettings.EnableSwitchToPreviousView = this.SwitchToPreviousView;
			localSettings.Timer = this.Timer;
		}

		public override void Reset()
		{
			var cloned = this.Cloned as AlarmSettingsVm;
			IsShowAndSoundAlarmIndications = cloned.IsShowAndSoundAlarmIndications;
			IsAlarmIndicationAutoDismiss = cloned.IsAlarmIndicationAutoDismiss;
			IsPlaySoundWithNewEvent = cloned.IsPlaySoundWithNewEvent;
			SwitchToPreviousView = cloned.SwitchToPreviousView;
			Timer = cloned.Timer;
		}

		/// <summary>
		/// A null other counts as equal, so a missing or differently typed Cloned reports no
		/// unsaved changes.
		/// </summary>
		public override bool IsDirtyVm() => !Equals(Cloned as AlarmSettingsVm);

		public bool Equals(AlarmSettingsVm other)
		{
			if (other is null)
			{
				return true;
			}
			return IsShowAndSoundAlarmIndications == other.IsShowAndSoundAlarmIndications &&
				   this.IsAlarmIndicationAutoDismiss == other.IsAlarmIndicationAutoDismiss &&
				   this.IsPlaySoundWithNewEvent == other.IsPlaySoundWithNewEvent &&
				   this.SwitchToPreviousView == other.SwitchToPreviousView &&
				   this.Timer == other.Timer;
		}
	}
}

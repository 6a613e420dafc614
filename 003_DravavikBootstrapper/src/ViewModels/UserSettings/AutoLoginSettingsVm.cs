/*
 * Holds the auto-login options of the settings dialog: stored credentials, whether auto login is
 * allowed, and whether to return to the last display. Init loads them from the local settings and
 * takes a JSON snapshot into Cloned. Reset restores from that snapshot, and Save writes the values
 * back, clearing the credentials when auto login is off. The _passwordChanged flag marks any
 * assignment to Password after loading, and IsDirtyVm treats that as a change even if the text is
 * the same.
 */
using Dravavik.Common.UI.Helpers;
using Newtonsoft.Json;
using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
	
    public class AutoLoginSettingsVm : SettingsVmBase
	{
		#region Fields

		private string _userName;
		private string _password;
		private bool _passwordChanged;
		private bool _isReturnToLastDisplay;
		private bool _isAllowAutoLogin;

		#endregion Fields

		public AutoLoginSettingsVm()
		{
			SubscribeLocaleChange();
			Order = 8;
			Header = "auto_login";
            IconKey = IconKeys.AutoLogin;
			Help = "Configure user credentials that will be used to auto log in to Dravavik when browsed to it\nThis option can be disabled by user authorization.";
			this.GetAuthZStream().Subscribe(this.ValidateAuthZ);
		}
		private void ValidateAuthZ(bool state)
		{
			this.IsEnabled = _authZService.AllowUserSettings;
		}
		#region Properties

		[JsonProperty()]
		public string UserName
		{
			get { return _userName; }
			set { SetProperty(ref _userName, value); }
		}

		[JsonProperty()]
		public string Password
		{
			get { return _password; }
			set
			{
				SetProperty(ref _password, value);
				// Set on every assignment, even of an equal value, which is why Init, Save and
				// Reset clear it again after they assign Password.
				_passwordChanged = true;
				RaisePropertyChanged(nameof(_passwordChanged));
			}
		}

		[JsonProperty()]
		public bool IsReturnToLastDisplay
		{
			get { return _isReturnToLastDisplay; }
			set { SetProperty(ref _isReturnToLastDisplay, value); }
		}

		[JsonProperty()]
		public bool IsAllowAutoLogin
		{
			get { return _isAllowAutoLogin; }
			set { SetProperty(ref _isAllowAutoLogin, value); }
		}

		#endregion Properties

		#region Overrides

		public override void Init(UserSettingsModel userSettings)
		{
			if (userSettings?.LocalSettings != null)
			{
				UserName = userSettings.LocalSettings.UserName;
				Password = userSettings.LocalSettings.Password;
				IsAllowAutoLogin = userSettings.LocalSettings.AutoLogin;
				IsReturnToLastDisplay = userSettings.LocalSettings.ReturnToLastDisplay;

				// Clears the flag raised by the Password assignment above, so freshly loaded
				// settings are not seen as changed.
				_passwordChanged = false;
				RaisePropertyChanged(nameof(_passwordChanged));
			}
			UpdateClonedObject();
		}

		protected override void UpdateClonedObject()
		{
			Cloned = Newtonsoft.Json.JsonConvert.DeserializeObject<AutoLoginSettingsVm>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
		}

		public override void Save(IUserSettingsService userSettingsService)
		{
			var localSettings = userSettingsService?.UserSettings?.LocalSettings;
			if (localSettings == null)
			{
				return;
			}
			localSettings.ReturnToLastDisplay = this.IsReturnToLastDisplay;
			localSettings.AutoLogin = this.IsAllowAutoLogin;
			// With auto login off, the credentials are nulled both on this page and in the local
			// settings; e.g. unchecking auto login and saving leaves both fields empty.
			if (!IsAllowAutoLogin)
			{
				UserName = null;
				Password = null;
			}
			localSettings.UserName = this.UserName;
			localSettings.Password = this.Password;
			
			_passwordChanged = false;
			RaisePropertyChanged(nameof(_passwordChanged));
		}

		private bool ValidateState()
		{
			// Auto login needs both a user name and a password; while either is empty, IsDirtyVm
			// reports no changes, which keeps the dialog's OK command disabled.
			if (IsAllowAutoLogin && (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password)))
			{
				return false;
			}
			return true;
		}

		public override void Reset()
		{
			var cloned = this.Cloned as AutoLoginSettingsVm;
			UserName = cloned.UserName;
			Password = cloned.Password;
			IsReturnToLastDisplay = cloned.IsReturnToLastDisplay;
			IsAllowAutoLogin = cloned.IsAllowAutoLogin;
			_passwordChanged = false;
		}

		#endregion Overrides

		public override bool IsDirtyVm() => ValidateState() && !Equals(Cloned as AutoLoginSettingsVm);

		public bool Equals(AutoLoginSettingsVm other)
		{
			if (other is null)
			{
				return true;
			}
			// Password is compared only through _passwordChanged, never by value.
			return UserName == other.UserName && !_passwordChanged
				&& IsReturnToLastDisplay == other.IsReturnToLastDisplay && IsAllowAutoLogin == other.IsAllowAutoLogin;
		}
	}
}

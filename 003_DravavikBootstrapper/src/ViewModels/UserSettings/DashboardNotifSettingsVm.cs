/*
 * Backs the dashboard notification page. A master "all notifications" flag pushes its value to the
 * individual flags and is recomputed from three of them, with a guard field that stops the two
 * directions from feeding back into each other. Init loads from local settings and takes a JSON
 * snapshot into Cloned; Reset restores from that snapshot and IsDirtyVm compares against it. Save
 * writes four flags back.
 */
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Prism.Events;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings;

public class DashboardNotifSettingsVm : SettingsVmBase
{
    /// <summary>
    /// Set while one side of the master/individual link is updating the other, so the update does
    /// not recurse.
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
        Order = 12;
        Header = "dash-notification";
        IconKey = IconKeys.Dashboard;
        Help = "Configure which events will show on dashboard. The listed system events may be turned off so they do not show on the local client dashboard.";
        // ValidateAuthZ ignores the pushed value and reads AllowDashboard from the authorization
        // service each time.
        GetAuthZStream().Subscribe(ValidateAuthZ);
    }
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
            // The master stores its own value even under the guard; only the cascade is skipped.
            // Setting it to true outside the guard sets all four flags to true, IsAutoArchive
            // included.
            SetProperty(ref _isAllNotifications, value);
            if (_ignoreSelectionChange)
            {
                return;
            }
            _ignoreSelectionChange = true;
            IsPasswordAlert = value;
            IsFailedLogin = value;
            IsAccessListViolation = value;
            IsAutoArchive = value;
            _ignoreSelectionChange = false;
        }
    }
        
    [JsonProperty]
    public bool IsPasswordAlert
    {
        get => _isPasswordAlert;
        set
        {
            SetProperty(ref _isPasswordAlert, value);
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
        set
        {
            SetProperty(ref _isAutoArchive, value);
        }
    }

    /// <summary>
    /// Recomputes the master from three flags; IsAutoArchive takes no part. Example: true, true,
    /// false gives false, and the guard keeps that false from being pushed back onto the three.
    /// </summary>
    private void RaiseAllNotificationsPropertyChanged()
    {
        if (_ignoreSelectionChange)
        {
            return;
        }
        _ignoreSelectionChange = true;
        IsAllNotifications = IsPasswordAlert && IsFailedLogin && IsAccessListViolation;
        _ignoreSelectionChange = false;
    }

    /// <summary>
    /// Order matters here. The stored master is applied first and cascades, then each individual
    /// flag overwrites its value and the master is recomputed. Stored All true with FailedLogin
    /// false therefore ends with the master false, while IsAutoArchive keeps the stored master
    /// value from the cascade.
    /// </summary>
    public override void Init(UserSettingsModel userSettings)
    {
        if (userSettings.LocalSettings != null)
        {
            IsAllNotifications = userSettings.LocalSettings.AllNotifications;
            IsPasswordAlert = userSettings.LocalSettings.PasswordAlert;
            IsFailedLogin = userSettings.LocalSettings.FailedLogin;
            IsAccessListViolation = userSettings.LocalSettings.AccessListViolation;
        }
        // The snapshot is taken even when LocalSettings is null, so the current values become the
        // baseline.
        UpdateClonedObject();
    }

    protected override void UpdateClonedObject()
    {
        Cloned = JsonConvert.DeserializeObject<DashboardNotifSettingsVm>(JsonConvert.SerializeObject(this));
    }

    public override void Save(IUserSettingsService userSettingsService)
    {
        if (userSettingsService?.UserSettings?.LocalSettings == null)
        {
            return;
        }

        userSettingsService.UserSettings.LocalSettings.AllNotifications = IsAllNotifications;
        userSettingsService.UserSettings.LocalSettings.PasswordAlert = IsPasswordAlert;
        userSettingsService.UserSettings.LocalSettings.FailedLogin = IsFailedLogin;
        userSettingsService.UserSettings.LocalSettings.AccessListViolation = IsAccessListViolation;
    }

    /// <summary>
    /// The master is restored first and the children after, so the final master follows the
    /// children; IsAutoArchive comes last and overrides what the cascade gave it.
    /// </summary>
    public override void Reset()
    {
        var cvm = Cloned as DashboardNotifSettingsVm;
        IsAllNotifications = cvm.IsAllNotifications;
        IsPasswordAlert = cvm.IsPasswordAlert;
        IsFailedLogin = cvm.IsFailedLogin;
        IsAccessListViolation = cvm.IsAccessListViolation;
        IsAutoArchive = cvm.IsAutoArchive;
    }

    public override bool IsDirtyVm()
    {
        return !Equals(Cloned as DashboardNotifSettingsVm);
    }

    /// <summary>
    /// A null snapshot counts as equal, so IsDirtyVm reports false when Cloned is missing or of
    /// another type.
    /// </summary>
    public bool Equals(DashboardNotifSettingsVm other)
    {
        if (other == null)
        {
            return true;
        }

        return IsAllNotifications == other.IsAllNotifications
               && IsPasswordAlert == other.IsPasswordAlert
               && IsFailedLogin == other.IsFailedLogin
               && IsAccessListViolation == other.IsAccessListViolation
               && IsAutoArchive == other.IsAutoArchive;
    }
}

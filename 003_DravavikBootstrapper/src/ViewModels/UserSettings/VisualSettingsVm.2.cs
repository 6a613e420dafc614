/*
 * Backs the visual settings tab: Init copies display flags from a user settings model into eight
 * bindable properties and takes a JSON snapshot, IsDirty compares the live values with that
 * snapshot, Reset copies it back, and Save writes the values into the settings service's model,
 * local flags before remote ones. Three VMDC flags sit beside these, fed by the authorization and
 * server feature streams subscribed in the constructor, and stay out of the snapshot and the
 * comparison. Reset reads the snapshot that Init takes, so Init comes first.
 */
using Newtonsoft.Json;
using Prism.Ioc;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Dravavik.Common;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.Services;
using Dravavik.Common.Service.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings;

/// <summary>
/// Opt-in serialization means only members marked [JsonProperty] are serialized into the snapshot
/// JSON; the VMDC flags also carry [JsonIgnore].
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class VisualSettingsVm : SettingsVmBase
{
    /// <summary>
    /// Latest server feature set from the version handler; it stays null until the stream emits.
    /// </summary>
    ServerFeatures _serverFeatures;
    IAppVersionHandler _appVersionHandler;
    private bool _allowVmdcControl;
    private bool _isVmdcModeLicensed;
    /// <summary>
    /// False until a feature set arrives; a null feature set also maps to false.
    /// </summary>
    private bool _isVMDCSupported = false;

    public VisualSettingsVm()
    {
        SubscribeLocaleChange();

        Order = 1;
        Header = "visual";
        IconKey = IconKeys.VisualEye;
        Help =
            " Configure different settings affecting the visual appearance of Dravavik on the local client computer.\n" +
            "- Keep original video aspect ratio or fit to the tile\n" +
            "- Show / Hide analytics bounding boxes(when available)\n" +
            "- Show / Hide on the monitoring screen, channels that were removed from the system but still have playback data\n" +
            "- Show / Hide the thumbnail presented when hovering over the playback timeline" +
            "- Set the way the resource list opens on the monitoring tab. Default is expanded";

        // ValidateAuthZ runs on each emission of the authorization stream and ignores the pushed
        // value, reading the flags from the authorization service instead.
        GetAuthZStream().Subscribe(ValidateAuthZ);

        _appVersionHandler = ContainerLocator.Container.Resolve<IAppVersionHandler>();
        // Each emission replaces the stored feature set and recomputes IsVMDCSupported from it.
        _appVersionHandler.SupportedFeaturesStream.Subscribe(v =>
        {
            _serverFeatures = v;
            IsVMDCSupported = _serverFeatures?.VMDCSupported ?? false;
        });
    }

    void ValidateAuthZ(bool state)
    {
        // VMDC  
        AllowVmdcControl = _authZService.AllowVmdcControl;
        // AllowVmdcControl mirrors the service's permission and IsVmdcModeLicensed its licence
        // flag, LicAllowVmdcControl.
        IsVmdcModeLicensed = _authZService.LicAllowVmdcControl;
    }

    [JsonIgnore] public bool AllowVmdcControl
    {
        get => _allowVmdcControl;
        set => SetProperty(ref _allowVmdcControl, value);
    }

    [JsonIgnore] public bool IsVmdcModeLicensed
    {
        get => _isVmdcModeLicensed;
        set => SetProperty(ref _isVmdcModeLicensed, value);
    }
    /// <summary>
    /// Set from the server feature stream; independent of the saved EnableVMDCMode choice.
    /// </summary>
    [JsonIgnore] public bool IsVMDCSupported
    {
        get => _isVMDCSupported;
        set => SetProperty(ref _isVMDCSupported, value);
    }

    private bool _isKeepVideoAspectRatio;
    [JsonProperty] public bool IsKeepVideoAspectRatio
    {
        get => _isKeepVideoAspectRatio;
        set => SetProperty(ref _isKeepVideoAspectRatio, value);
    }

    private bool _showAnalytics;
    [JsonProperty] public bool ShowAnalytics
    {
        get => _showAnalytics;
        set => SetProperty(ref _showAnalytics, value);
    }

    bool _isShowRemovedChannels;

    /// <summary>
    /// Stored in the remote bag as ShowPlaybackChannels, a different name from this property.
    /// </summary>
    [JsonProperty] public bool IsShowRemovedChannels
    {
        get => _isShowRemovedChannels;
        set => SetProperty(ref _isShowRemovedChannels, value);
    }

    bool _isShowThumbnailImageOnTimeline;

    [JsonProperty] public bool IsShowThumbnailImageOnTimeline
    {
        get => _isShowThumbnailImageOnTimeline;
        set => SetProperty(ref _isShowThumbnailImageOnTimeline, value);
    }
    bool _isResourceListInitialState;

    [JsonProperty] public bool IsResourceListInitialState
    {
        get => _isResourceListInitialState;
        set => SetProperty(ref _isResourceListInitialState, value);
    }

    /// <summary>
    /// Persisted in LocalSettings, unlike the six remote-bag properties; ShowVideoInfoIcon below is
    /// the other local one.
    /// </summary>
    private bool _isShowClientMonitoringIcon;
    [JsonProperty]
    public bool IsShowClientMonitoringIcon
    {
        get => _isShowClientMonitoringIcon;
        set => SetProperty(ref _isShowClientMonitoringIcon, value);
    }

    private bool _showVideoInfoIcon;
    [JsonProperty]
    public bool ShowVideoInfoIcon
    {
        get => _showVideoInfoIcon;
        set => SetProperty(ref _showVideoInfoIcon, value);
    }

    private bool _enableVMDCMode;
    [JsonProperty]
    public bool EnableVMDCMode
    {
        get => _enableVMDCMode;
        set => SetProperty(ref _enableVMDCMode, value);
    }

    public override void Init(UserSettingsModel userSettings)
    {
        // A null model returns before the snapshot, leaving Cloned as it was.
        if (userSettings == null)
            return;

        // Local and remote parts are checked separately, so one can load while the other keeps its
        // current values.
        if (userSettings?.LocalSettings != null)
        {
            IsShowClientMonitoringIcon = userSettings.LocalSettings.ShowClientMonitoringIcon;
            ShowVideoInfoIcon = userSettings.LocalSettings.ShowVideoInfoIcon;
        }

        if (userSettings?.RemoteSettings?.Bag != null)
        {
            IsKeepVideoAspectRatio = userSettings.RemoteSettings.Bag.KeepVideoAspectRatio;
            ShowAnalytics = userSettings.RemoteSettings.Bag.ShowAnalytics;
            IsShowRemovedChannels = userSettings.RemoteSettings.Bag.ShowPlaybackChannels;
            IsShowThumbnailImageOnTimeline = userSettings.RemoteSettings.Bag.ShowThumbnail;
            IsResourceListInitialState = userSettings.RemoteSettings.Bag.ResourceListInitialState;
            EnableVMDCMode = userSettings.RemoteSettings.Bag.VmdcMode;
        }

        // Snapshot taken last so IsDirty reads false right after loading.
        UpdateClonedObject();
    }

    protected override void UpdateClonedObject()
    {
        // Serialize-then-deserialize copy holding the opt-in properties; deserializing runs the
        // parameterless constructor, so the copy also sets its tab metadata and stream
        // subscriptions.
        Cloned = JsonConvert.DeserializeObject<VisualSettingsVm>(JsonConvert.SerializeObject(this));
    }

    public override void Save(IUserSettingsService userSettingsService)
    {
        if (userSettingsService?.UserSettings == null)
            return;

        // Local flags are written before the remote bag check, so with a null bag they are still
        // written while the six remote values are not.
        userSettingsService.UserSettings.LocalSettings.ShowClientMonitoringIcon
            = IsShowClientMonitoringIcon;
        userSettingsService.UserSettings.LocalSettings.ShowVideoInfoIcon
            = ShowVideoInfoIcon;

        if (userSettingsService.UserSettings.RemoteSettings?.Bag == null)
            return;

        userSettingsService.UserSettings.RemoteSettings.Bag.KeepVideoAspectRatio = IsKeepVideoAspectRatio;
        userSettingsService.UserSettings.RemoteSettings.Bag.ShowAnalytics = ShowAnalytics;
        userSettingsService.UserSettings.RemoteSettings.Bag.ShowPlaybackChannels = IsShowRemovedChannels;
        userSettingsService.UserSettings.RemoteSettings.Bag.ShowThumbnail = IsShowThumbnailImageOnTimeline;
        userSettingsService.UserSettings.RemoteSettings.Bag.ResourceListInitialState = IsResourceListInitialState;
        userSettingsService.UserSettings.RemoteSettings.Bag.VmdcMode = EnableVMDCMode;

    }

    public override void Reset()
    {
        // Restores all eight persisted properties, local and remote, from the snapshot; the VMDC
        // authorization and support flags are untouched.
        var cloned = Cloned as VisualSettingsVm;

        IsKeepVideoAspectRatio = cloned.IsKeepVideoAspectRatio;
        ShowAnalytics = cloned.ShowAnalytics;
        IsShowRemovedChannels = cloned.IsShowRemovedChannels;
        IsShowThumbnailImageOnTimeline = cloned.IsShowThumbnailImageOnTimeline;
        IsResourceListInitialState = cloned.IsResourceListInitialState;
        IsShowClientMonitoringIcon = cloned.IsShowClientMonitoringIcon;
        ShowVideoInfoIcon = cloned.ShowVideoInfoIcon;
        EnableVMDCMode = cloned.EnableVMDCMode;
    }

    /// <summary>
    /// Example: after Init loads ShowAnalytics true, unchecking it makes Equals false and IsDirty
    /// true; Reset or rechecking makes it false again. Without a snapshot Equals gets null and
    /// returns true, so IsDirty is false.
    /// </summary>
    public override bool IsDirty => !Equals(Cloned as VisualSettingsVm);

    public bool Equals(VisualSettingsVm? other)
    {
        if (other == null)
            return true;

        // Compares the same eight properties that Reset restores.
        return IsKeepVideoAspectRatio == other.IsKeepVideoAspectRatio &&
               ShowAnalytics == other.ShowAnalytics &&
               IsShowRemovedChannels == other.IsShowRemovedChannels &&
               IsShowThumbnailImageOnTimeline == other.IsShowThumbnailImageOnTimeline &&
               IsResourceListInitialState == other.IsResourceListInitialState &&
               IsShowClientMonitoringIcon == other.IsShowClientMonitoringIcon &&
               ShowVideoInfoIcon == other.ShowVideoInfoIcon &&
               EnableVMDCMode == other.EnableVMDCMode;
    }
}

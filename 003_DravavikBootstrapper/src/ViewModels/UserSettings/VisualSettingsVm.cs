/*
 * View model for the visual settings page. Init copies flags from the local and remote user
 * settings into bindable properties, then stores a snapshot of them in Cloned through a JSON round
 * trip. Reset copies that snapshot back, IsDirtyVm compares against it, and Save writes the
 * properties into the settings service's model. The class opts in to serialization, so only
 * [JsonProperty] members enter the snapshot. The VMDC permission and support flags come from the
 * authorization and server-feature streams and are never saved.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Helpers;
using Prism.Ioc;


namespace Dravavik.Bootstrapper.ViewModels.UserSettings;

[JsonObject(MemberSerialization.OptIn)]
public class VisualSettingsVm : SettingsVmBase
{
	private ServerFeatures _serverFeatures;
	private IAppVersionHandler _appVersionHandler;

	public VisualSettingsVm()
	{
		SubscribeLocaleChange();
		Order = 1;
		Header = "visual";
		IconKey = IconKeys.VisualEye;
		Help = " Configure different settings affecting the visual appearance of Dravavik on the local client computer.\n" +
		       "- Keep original video aspect ratio or fit to the tile\n" +
		       "- Show / Hide analytics bounding boxes(when available)\n" +
		       "- Show / Hide on the monitoring screen, channels that were removed from the system but still have playback data\n" +
		       "- Show / Hide the thumbnail presented when hovering over the playback timeline" +
		       "- Set the way the resource list opens on the monitoring tab. Default is expanded";
		// ValidateAuthZ ignores the pushed bool and reads both VMDC permissions from _authZService
		// on every emission.
		GetAuthZStream().Subscribe(ValidateAuthZ);
		// JsonConvert also runs this parameterless constructor when it builds a clone, so each
		// clone subscribes to these streams too.
		_appVersionHandler = ContainerLocator.Container.Resolve<IAppVersionHandler>();
		// Each feature update replaces _serverFeatures and refreshes IsVMDCSupported for binding.
		_appVersionHandler.SupportedFeaturesStream.Subscribe(v =>
		{
			_serverFeatures = v;
			IsVMDCSupported = _serverFeatures.VMDCSupported;
		});
	}
	private bool _allowVmdcControl;

	[JsonIgnore]
	public bool AllowVmdcControl
	{
		get => _allowVmdcControl;
		set => SetProperty(ref _allowVmdcControl, value);
	}

	private void ValidateAuthZ(bool state)
	{
		AllowVmdcControl = _authZService.AllowVmdcControl;
		IsVmdcModeLicensed = _authZService.LicAllowVmdcControl;
	}

	private bool _isVmdcModeLicensed;

	[JsonIgnore]
	public bool IsVmdcModeLicensed
	{
		get => _isVmdcModeLicensed;
		set => SetProperty(ref _isVmdcModeLicensed, value);
	}

	private bool _isVMDCSupported;

	[JsonIgnore]
	public bool IsVMDCSupported
	{
		get => _isVMDCSupported;
		set => SetProperty(ref _isVMDCSupported, value);
	}


	/// <summary>
	/// The [JsonProperty] flags from here on are the ones the snapshot captures and Equals
	/// compares.
	/// </summary>
	private bool isKeepVideoAspectRatio;
	[JsonProperty]
	public bool IsKeepVideoAspectRatio
	{
		get => isKeepVideoAspectRatio;
		set => SetProperty(ref isKeepVideoAspectRatio, value);
	}

	private bool showAnalytics;
	[JsonProperty]
	public bool ShowAnalytics
	{
		get => showAnalytics;
		set => SetProperty(ref showAnalytics, value);
	}

	private bool isShowRemovedChannels;
	[JsonProperty]
	public bool IsShowRemovedChannels
	{
		get => isShowRemovedChannels;
		set => SetProperty(ref isShowRemovedChannels, value);
	}

	private bool isShowThumbnailImageOnTimeline;
	[JsonProperty]
	public bool IsShowThumbnailImageOnTimeline
	{
		get => isShowThumbnailImageOnTimeline;
		set => SetProperty(ref isShowThumbnailImageOnTimeline, value);
	}

	private bool isResourceListInitialState;
	[JsonProperty]
	public bool IsResourceListInitialState
	{
		get => isResourceListInitialState;
		set => SetProperty(ref isResourceListInitialState, value);
	}

	private bool isShowClientMonitoringIcon;
	[JsonProperty]
	public bool IsShowClientMonitoringIcon
	{
		get => isShowClientMonitoringIcon;
		set => SetProperty(ref isShowClientMonitoringIcon, value);
	}

	private bool showVideoInfoIcon;
	[JsonProperty]
	public bool ShowVideoInfoIcon
	{
		get => showVideoInfoIcon;
		set => SetProperty(ref showVideoInfoIcon, value);
	}

	private bool enableVMDCMode;
	[JsonProperty]
	public bool EnableVMDCMode
	{
		get => enableVMDCMode;
		set => SetProperty(ref enableVMDCMode, value);
	}

	#region Methods

	public override void Init(UserSettingsModel userSettings)
	{
		// With a null model, UpdateClonedObject is not reached, so Cloned is left unchanged.
		if (userSettings == null) return;
		// The local and remote parts are copied independently. A missing part leaves its
		// properties at their current values.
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

		// The snapshot is taken after loading, so a freshly loaded page compares equal to it and
		// is not dirty.
		UpdateClonedObject();
	}

	protected override void UpdateClonedObject()
	{
		// The serialize-then-deserialize round trip yields a separate object holding only the
		// [JsonProperty] members.
		Cloned = JsonConvert.DeserializeObject<VisualSettingsVm>(JsonConvert.SerializeObject(this));
	}

	public override void Save(IUserSettingsService userSettingsService)
	{
		// The local flags are written before the remote bag is checked, so they are saved even
		// when the bag is missing.
		if (userSettingsService?.UserSettings == null) return;
		userSettingsService.UserSettings.LocalSettings.ShowClientMonitoringIcon = this.IsShowClientMonitoringIcon;
		userSettingsService.UserSettings.LocalSettings.ShowVideoInfoIcon = this.ShowVideoInfoIcon;

		if (userSettingsService.UserSettings.RemoteSettings?.Bag == null) return;
		userSettingsService.UserSettings.RemoteSettings.Bag.KeepVideoAspectRatio = this.IsKeepVideoAspectRatio;
		userSettingsService.UserSettings.RemoteSettings.Bag.ShowAnalytics = this.ShowAnalytics;
		userSettingsService.UserSettings.RemoteSettings.Bag.ShowPlaybackChannels = this.IsShowRemovedChannels;
		userSettingsService.UserSettings.RemoteSettings.Bag.ShowThumbnail = this.IsShowThumbnailImageOnTimeline;
		userSettingsService.UserSettings.RemoteSettings.Bag.ResourceListInitialState = this.IsResourceListInitialState;
		userSettingsService.UserSettings.RemoteSettings.Bag.VmdcMode = this.EnableVMDCMode;
	}

	public override void Reset()
	{
		// Requires Cloned to hold a VisualSettingsVm, which Init sets through UpdateClonedObject.
		var clone = this.Cloned as VisualSettingsVm;
		IsKeepVideoAspectRatio = clone.IsKeepVideoAspectRatio;
		ShowAnalytics = clone.ShowAnalytics;
		IsShowRemovedChannels = clone.IsShowRemovedChannels;
		IsShowThumbnailImageOnTimeline = clone.IsShowThumbnailImageOnTimeline;
		IsResourceListInitialState = clone.IsResourceListInitialState;
		IsShowClientMonitoringIcon = clone.IsShowClientMonitoringIcon;
		ShowVideoInfoIcon = clone.ShowVideoInfoIcon;
		EnableVMDCMode = clone.EnableVMDCMode;
	}

	public override bool IsDirtyVm()
	{
		// If Cloned is null or of another type, the cast yields null. Equals treats null as equal,
		// so the page then reports clean.
		return !this.Equals(this.Cloned as VisualSettingsVm);
	}

	public bool Equals(VisualSettingsVm? other)
	{
		if (other == null)
		{
			return true;
		}

		// Compares only the eight persisted flags; the VMDC permission and support flags play no
		// part.
		return IsKeepVideoAspectRatio == other.IsKeepVideoAspectRatio &&
		       ShowAnalytics == other.ShowAnalytics &&
		       IsShowRemovedChannels == other.IsShowRemovedChannels &&
		       IsShowThumbnailImageOnTimeline == other.IsShowThumbnailImageOnTimeline &&
		       IsResourceListInitialState == other.IsResourceListInitialState &&
		       IsShowClientMonitoringIcon == other.IsShowClientMonitoringIcon &&
		       ShowVideoInfoIcon == other.ShowVideoInfoIcon &&
		       EnableVMDCMode == other.EnableVMDCMode;
	}
	#endregion
}

/*
 * Holds the 360° dewarp settings of one video channel: provider, lens type, mounting, an on/off
 * switch and a list of named view presets. Load attaches a ConfigVideoResourceVm, and
 * LoadDewarpSetting fills the lists and fields from the resource model before RegisterProp sets up
 * change tracking against that model. The preset commands edit the Presets collection in place,
 * and selecting a preset or changing the mounting redraws the dewarped view through the attached
 * resource VM. Save writes the settings back as JSON together with a "Camera360" source-property
 * tag, then resets the dirty state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

public class Camera360SettingVm : SettingBaseVm
{
    private readonly IVideoChannelService _videoChannelService;

	/// <summary>
	/// Builds one reusable error dialog for duplicate numeric ids, which
	/// ExecuteSave360ModePresetCommand shows. Both of its buttons only hide it again.
	/// </summary>
	public Camera360SettingVm(IVideoChannelService videoChannelService)
    {
        Header = "360";
        IconKey = ConfigIconKeys.Config360;
        ShowFooter = true;
        TrackErrors = true;
        _videoChannelService = videoChannelService;

        ValidateLicense();

        _alertDialogVm = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 220,
            Content = new AlertVm
            {
                Content = "Numeric Id with same number already exists in the presets.",
                OkContent = "Ok",
                IsCancelVisible = false
            },
            ShowHeader = true,
            Header = "Error",
            ShowCancelButton = false,
            OkCommand = new DelegateCommand(() => { HideDialog(_alertDialogVm); }),
            CancelCommand = new DelegateCommand(() => { HideDialog(_alertDialogVm); })
        };
    }

    /// <summary>
    /// Each emission of the auth update stream sets IsLicensed again from the 360 lens-dewarp
    /// licence flag, so licensing can change while this VM lives.
    /// </summary>
    private void ValidateLicense()
    {
        GetAuthZStream();
        _authZService.AuthUpdateStream.Subscribe(l => { IsLicensed = _authZService.LicAllow360LensDewarp; });
    }

    /// <summary>
    /// Every ViewType value, in enum declaration order, for the view picker.
    /// </summary>
    public IEnumerable<ViewType> DisplayList { get; } = Enum.GetValues(typeof(ViewType)).Cast<ViewType>();

    private bool _is360ModeEnabled = false;

    /// <summary>
    /// Turning the mode on with no presets adds a "Home" preset right away, so an enabled channel
    /// always has at least one. The value is also copied to the resource VM's Is360ViewOverridden
    /// on every set, including false.
    /// </summary>
    public bool Is360ModeEnabled
    {
        get => _is360ModeEnabled;

        set
        {
            SetProperty(ref _is360ModeEnabled, value);

            if (value && Presets.Any() == false)
            {
                ExecuteAdd360ModePresetCommand();
            }

            _configVideoResourceVm.Is360ViewOverridden = value;
        }
    }

    private string? _lensType = null;

    public string? LensType
    {
        get => _lensType;

        set
        {
            SetProperty(ref _lensType, value);
        }
    }

    private MountPosType _mounting = MountPosType.Ground;

    /// <summary>
    /// SetDisplayView runs as the change callback, so a new mounting redraws the current view.
    /// </summary>
    public MountPosType Mounting
    {
        get => _mounting;

        set
        {
            SetProperty(ref _mounting, value, SetDisplayView);
        }
    }

    private string? _provider = null;

    public string? Provider
    {
        get => _provider;

        set
        {
            SetProperty(ref _provider, value);
        }
    }

    /// <summary>
    /// Redraws with the selected preset's display, or PanoramaView if no preset is selected. It
    /// does nothing until _isLoaded is set. Exceptions are swallowed because this is async void and
    /// called from property setters.
    /// </summary>
    private async void SetDisplayView()
    {
        try
        {
            if (_isLoaded)
            {
                await DisplayDewarpView(SelectedPreset?.Display ?? ViewType.PanoramaView);
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// The view is drawn with the player model, which carries only the selected preset. The
    /// Task.Yield runs only when the resource VM reports true, and it gives control back before the
    /// task completes.
    /// </summary>
    private async Task DisplayDewarpView(ViewType viewType, bool setDefault = false)
    {
        if (_configVideoResourceVm?.DisplayDewarpView(GetPlayerDewarpSettingsModel(), viewType, setDefault) ?? false)
        {
            await Task.Yield();
        }
    }

    private DelegateCommand<ViewType?>? _setDisplayViewCommand;

    public DelegateCommand<ViewType?> SetDisplayViewCommand =>
        _setDisplayViewCommand ?? (_setDisplayViewCommand = new DelegateCommand<ViewType?>(ExecuteSetDisplayViewCommand));

    /// <summary>
    /// A null view type is ignored. Otherwise the view is shown with setDefault true, unlike the
    /// redraws caused by selection or mounting.
    /// </summary>
    private async void ExecuteSetDisplayViewCommand(ViewType? viewType)
    {
        try
        {
            if (viewType is not null)
            {
                await DisplayDewarpView((ViewType)viewType, setDefault: true);
            }
        }
        catch (Exception) { }
    }

    private DewarpPresetVm? _selectedPreset = null;

    /// <summary>
    /// Selecting a non-null preset redraws its view. Setting null, as done when 360 mode is
    /// cleared, draws nothing.
    /// </summary>
    public DewarpPresetVm? SelectedPreset
    {
        get => _selectedPreset;

        set
        {
            SetProperty(ref _selectedPreset, value);

            if (value is not null)
            {
                SetDisplayView();
            }
        }
    }

    private ObservableCollection<DewarpPresetVm> _presets = new ObservableCollection<DewarpPresetVm>();

    public ObservableCollection<DewarpPresetVm> Presets
    {
        get => _presets;
        set => SetProperty(ref _presets, value);
    }

    private IEnumerable<string>? _providerList = null;

    public IEnumerable<string>? ProviderList
    {
        get => _providerList;
        set => SetProperty(ref _providerList, value);
    }

    private IEnumerable<string>? _lensTypeList = null;

    public IEnumerable<string>? LensTypeList
    {
        get => _lensTypeList;
        set => SetProperty(ref _lensTypeList, value);
    }


    /// <summary>
    /// A new sequence is enumerated on each get, with all MountPosType values.
    /// </summary>
    public IEnumerable<MountPosType> MountingList
    {
        get => Enum.GetValues(typeof(MountPosType)).Cast<MountPosType>();
    }

    private ICommand? _add360ModePresetCommand = null;

    public ICommand Add360ModePresetCommand
        => _add360ModePresetCommand ?? (_add360ModePresetCommand = new DelegateCommand(ExecuteAdd360ModePresetCommand));

    private ICommand? _edit360ModePresetCommand = null;

    public ICommand Edit360ModePresetCommand
        => _edit360ModePresetCommand ?? (_edit360ModePresetCommand = new DelegateCommand<Guid?>(ExecuteEdit360ModePresetCommand));

    private ICommand? _save360ModePresetCommand = null;

    public ICommand Save360ModePresetCommand
        => _save360ModePresetCommand ?? (_save360ModePresetCommand = new DelegateCommand<Guid?>(ExecuteSave360ModePresetCommand));

    private ICommand? _delete360ModePresetCommand = null;

    public ICommand Delete360ModePresetCommand
        => _delete360ModePresetCommand ?? (_delete360ModePresetCommand = new DelegateCommand<Guid?>(ExecuteDelete360ModePresetCommand));

    private ICommand? _goToPresetCommand = null;

    public ICommand GoToPresetCommand
        => _goToPresetCommand ?? (_goToPresetCommand = new DelegateCommand<Guid?>(ExecuteGoToPresetCommand));

    private ICommand? _setHomePresetCommand = null;

    public ICommand SetHomePresetCommand
        => _setHomePresetCommand ?? (_setHomePresetCommand = new DelegateCommand<Guid?>(ExecuteSetHomePresetCommand));

    /// <summary>
    /// The first preset is named "Home". The new preset becomes home only if no preset already is,
    /// so there is at most one home preset. "-" marks an unset numeric id, which saving turns into
    /// "-1". The new preset is also selected, which redraws the view.
    /// </summary>
    private void ExecuteAdd360ModePresetCommand()
    {
        var preset = new DewarpPresetVm
        {
            Name = Presets.Count == 0 ? "Home" : "New Preset",
            Id = Guid.NewGuid(),
            NumericIdDisplay = "-",
            NumericId = "-",
            IsHomePreset = !Presets.Any(item => item.IsHomePreset),
            Display = ViewType.PanoramaView,
            SetDisplayViewCommand = SetDisplayViewCommand
        };

        preset.RegisterProps();

        Presets.Add(preset);

        SelectedPreset = preset;
    }

    /// <summary>
    /// Editing starts only when no preset is already in edit mode. The current name is kept in
    /// _presetName and the field is blanked for typing. The error flag is set until a save
    /// succeeds.
    /// </summary>
    private void ExecuteEdit360ModePresetCommand(Guid? presetId)
    {
        if

        (
	        !Presets.Any(v => v.IsInEditMode)
        )
        {
            Presets.ToList().ForEach(item => { item.IsInEditMode = false; });

            var preset = Presets.FirstOrDefault(item => item.Id == presetId);

            if (preset is not null)
            {
                _presetName = preset.Name;
                preset.Name = string.Empty;
                preset.IsInEditMode = true;
                preset.SetPresetError(true);
            }

        }
    }

    /// <summary>
    /// A blank name falls back to the name stashed when editing began. Numeric ids "-" and "-1"
    /// count as unset and never clash. Any other id shared with a different preset shows the alert,
    /// keeps the preset in edit mode and stops the save.
    /// </summary>
    private async void ExecuteSave360ModePresetCommand(Guid? presetId)
    {
        try
        {
            var preset = Presets.FirstOrDefault(item => item.Id == presetId);

            if (preset is not null)
            {
                if (string.IsNullOrWhiteSpace(preset.Name))
                {
                    preset.Name = _presetName;
                    _presetName = string.Empty;
                }

                if (

	                preset.NumericId != "-"
	                 && preset.NumericId != "-1"
	                 && Presets
			                 .Any(v => v.Id != presetId
					                   && !string.IsNullOrWhiteSpace(v.NumericId)
					                   && v.NumericId == preset.NumericId)
                )
                {
                    ShowDialog(_alertDialogVm);
                    preset.SetPresetError(true);
                    return;
                }

                preset.SetPresetError(false);

                preset.IsInEditMode = false;

                // The live pan/tilt/zoom for the preset's view type is read back from the player
                // session. When a position comes back, PositionSaved stays true for about one
                // second, then it is cleared either way.
                var position = await GetDewarpSettings(preset.Display);

                if (position is not null)
                {
                    preset.PositionSaved = true;
                    preset.Position = position;

                    await Task.Delay(1000);
                }

                preset.PositionSaved = false;




            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// If the removed preset was selected, selection moves to the home preset, or to null if the
    /// home preset was the one removed.
    /// </summary>
    private void ExecuteDelete360ModePresetCommand(Guid? presetId)
    {
        var preset = Presets.FirstOrDefault(item => item.Id == presetId);

        if (preset is not null)
        {
            Presets.Remove(preset);

            if (SelectedPreset?.Id == preset.Id)
            {
                SelectedPreset = Presets.FirstOrDefault(item => item.IsHomePreset);
            }

        }
    }

    private void ExecuteGoToPresetCommand(Guid? presetId)
    {
        var preset = Presets.FirstOrDefault(item => item.Id == presetId);

        if (preset is not null)
        {
            SelectedPreset = preset;
        }
    }

    /// <summary>
    /// Clears the home flag on every preset, then sets it on the match. An unknown id leaves no
    /// home preset. The collection is rebuilt with home first; OrderByDescending is stable, so the
    /// other presets keep their order.
    /// </summary>
    private void ExecuteSetHomePresetCommand(Guid? presetId)
    {
        Presets.ToList().ForEach(item => { item.IsHomePreset = false; });

        var preset = Presets.FirstOrDefault(item => item.Id == presetId);

        if (preset is not null)
        {
            preset.IsHomePreset = true;
        }

        Presets = new ObservableCollection<DewarpPresetVm>(Presets.OrderByDescending(v => v.IsHomePreset)
            .ToList());
    }

    private ConfigVideoResourceVm? _configVideoResourceVm = null;

    private string _presetName = string.Empty;

    private readonly DialogVm _alertDialogVm;
    private readonly IDisposable _dewarpDisposable;
    private bool _isLoaded = false;

    /// <summary>
    /// A null VM or the one already loaded is ignored, so loading the same channel twice does not
    /// reload its settings.
    /// </summary>
    public override void Load(ConfigVideoResourceVm configVideoResourceVm)
    {
        if (configVideoResourceVm is null || configVideoResourceVm == _configVideoResourceVm)
        {
            return;
        }

        // Cleared while a new channel loads, so SetDisplayView will not redraw until it finishes.
        _isLoaded = false;

        base.Load(configVideoResourceVm);

        _dewarpDisposable?.Dispose();

        _configVideoResourceVm = configVideoResourceVm;

        LoadDewarpSetting();

        _isLoaded = true;
    }

    /// <summary>
    /// With no resource model the method stops after the base setup. Otherwise AvStrategyVisitor is
    /// given this host and the model.
    /// </summary>
    public override void InitSetting(ResourceModel? resourceModel, object? metaInfo)
    {
        base.InitSetting(resourceModel, metaInfo);

        InitApplyAllCommand(false);

        if (resourceModel == null)
        {
            return;
        }

        AvStrategyVisitor.AcceptHost(this, resourceModel);
    }

    /// <summary>
    /// Each predicate reports a property as changed when it differs from the stored model.
    /// Is360ModeEnabled is compared with whether the model has any DewarpSettingsModel at all.
    /// </summary>
    private void RegisterProp()
    {
        RegisterCollection(Presets, false);

        RegisterProp(nameof(Is360ModeEnabled),
            () => Is360ModeEnabled != (_resourceModel?.DewarpSettingsModel is not null));
        RegisterProp(nameof(Provider), () => Provider != _resourceModel?.DewarpSettingsModel?.Provider);
        RegisterProp(nameof(LensType), () => LensType != _resourceModel?.DewarpSettingsModel?.LensType);
        RegisterProp(nameof(Mounting), () => Mounting != _resourceModel?.DewarpSettingsModel?.Mounting);
    }

    private string? DefaultLensString(string? lens)
    {
        return lens + DefaultString;
    }

    /// <summary>
    /// Provider and lens lists are fetched first, so the saved lens can be matched to its
    /// "(default)" label. A channel with 360 enabled gets its stored values and presets, and its
    /// stored home preset is flagged, selected and moved to the front. Any other channel gets
    /// defaults. Change tracking is registered last, after all these values are in place.
    /// </summary>
    private async Task LoadDewarpSetting()
    {
        try
        {
            if (_configVideoResourceVm is not null)
            {
                ProviderList = await _configVideoResourceVm.Get360Providers();

                var lensTypes = await _configVideoResourceVm.Get360LensTypes();

                LensTypeList = SetDefaultLensType(lensTypes, DefaultLens);

                if (_resourceModel?.Camera360Enabled ?? false)
                {
                    var dewarpSetting = _resourceModel.DewarpSettingsModel;

                    Provider = dewarpSetting.Provider;
                    // The stored lens value has no suffix, so a stored "B9VVT" becomes "B9VVT
                    // (default)" to match the entry in LensTypeList.
                    LensType = dewarpSetting.LensType == DefaultLens ? DefaultLensString(DefaultLens) : dewarpSetting.LensType;

                    Presets = LoadPreset(dewarpSetting.Presets);

                    Mounting = dewarpSetting.Mounting;

                    Is360ModeEnabled = true;

                    var homePreset = Presets.Where(item => item.Id == dewarpSetting.HomePreset).FirstOrDefault();

                    if (homePreset is not null)
                    {
                        homePreset.IsHomePreset = true;

                        SelectedPreset = homePreset;
                    }

                    Presets = new ObservableCollection<DewarpPresetVm>(Presets.OrderByDescending(v => v.IsHomePreset)
                        .ToList());


                }
                else
                {
                    Is360ModeEnabled = false;

                    Provider = ProviderList?.FirstOrDefault();
                    // The lens option "B9VVT" (DefaultLens) is the default for o360, else the first lens.
                    LensType = LensTypeList?.FirstOrDefault(item => item.Contains(DefaultLens)) ?? LensTypeList?.FirstOrDefault();
                    // Always yields MountPosType.Ground while MountingList is non-empty.
                    Mounting = MountingList.Select(item => item = MountPosType.Ground).FirstOrDefault();
                }

                RegisterProp();
            }
        }
        catch (Exception) { }
    }

    private const string DefaultLens = "B9VVT";
    private const string DefaultString = " (default)";

    /// <summary>
    /// Adds the " (default)" suffix to the first exact match of defaultLens in a copy of the list.
    /// For ["X", "Y", "B9VVT"] the index is 2, which gives "B9VVT (default)". A match at index 0 is
    /// left as it is.
    /// </summary>
    public List<string> SetDefaultLensType(IEnumerable<string>? lensTypes, string defaultLens)
    {
        var applyDefault = lensTypes.ToList();

        int index = applyDefault.FindIndex(item => item == defaultLens);
        // need to eliminate the first instance "NO Value"
        if (index > 0)
        {
            applyDefault[index] = DefaultLensString(applyDefault[index]);
        }
        return applyDefault;
    }

    /// <summary>
    /// Each stored preset becomes a VM that shares this class's SetDisplayViewCommand, so its view
    /// button redraws through DisplayDewarpView.
    /// </summary>
    private ObservableCollection<DewarpPresetVm> LoadPreset(List<DewarpPresets> presets)
    {
        return new ObservableCollection<DewarpPresetVm>(presets.Select(v =>
        {
            var preset = new DewarpPresetVm();
            preset.LoadModel(v);
            preset.SetDisplayViewCommand = SetDisplayViewCommand;
            return preset;
        }).ToList());
    }

    /// <summary>
    /// The channel properties are read fresh from the service, and only the "Camera360" tag and
    /// DewarpSettings are changed before writing back. Saving with the mode on and no presets first
    /// adds a Home preset. Saving with it off clears the presets and the dewarp view, so
    /// DewarpSettings is written as null.
    /// </summary>
    public override async Task<bool> Save(bool suppressSpinner)
    {
        ShowGlobalSpinner = !suppressSpinner;

        var video = await _videoChannelService.GetVideoChannelProperties(_resourceModel!.Id);

        if (Is360ModeEnabled)
        {
            if (Presets.Any() == false)
            {
                ExecuteAdd360ModePresetCommand();
            }

            if (!video.SourceProperties.Contains("Camera360"))
            {
                video.SourceProperties.Add("Camera360");
            }
        }
        else
        {
            video.SourceProperties.Remove("Camera360");

            Presets.Clear();
            _configVideoResourceVm.RemoveDewarpView();
            SelectedPreset = null;
        }

        var dewarpSetting = GetDewarpSettingsModel();

        video.DewarpSettings = dewarpSetting is not null ? JsonConvert.SerializeObject(dewarpSetting) : null;

        var result = await _videoChannelService.UpdateVideoChannelProperties(video);

        // Change tracking is reset and an audit entry is logged only when the update succeeds. The
        // spinner is hidden either way.
        if (result)
        {
            ResetChangeStatus();

            await _auditLogger.Log("ConfigVideoChannel", "Modification",
                "Update", $"{"360° settings"} changed for {_resourceModel?.Name}");
        }

        ShowGlobalSpinner = false;

        return result;
    }

    /// <summary>
    /// Tracking is registered again so the current values become the new baseline, then the dirty
    /// flag is cleared.
    /// </summary>
    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();
        RegisterProp();
        SetDirty(false);
    }

    /// <summary>
    /// The presets collection is unregistered and the registries are cleared before reloading, so
    /// tracking starts from the stored model again. The spinner stays up until the reload finishes.
    /// </summary>
    public override async void Reset()
    {
        ShowGlobalSpinner = true;

        RegisterCollection(Presets, true);

        ClearRegistries();

        await LoadDewarpSetting();

        Refresh360Control();

        SetError(false);
        ResetChangeStatus();

        ShowGlobalSpinner = false;
    }

    /// <summary>
    /// When the mode is off, the presets, the player's dewarp view and the selection are all
    /// cleared.
    /// </summary>
    public void Refresh360Control()
    {
        if (!Is360ModeEnabled)
        {
            Presets?.Clear();
            _configVideoResourceVm?.RemoveDewarpView();
            SelectedPreset = null;
        }
    }

    /// <summary>
    /// Disposes the attached resource VM and drops the reference, after change tracking on the
    /// presets is removed.
    /// </summary>
    public override void Dispose()
    {
        RegisterCollection(Presets, true);

        ClearRegistries();
        if (_configVideoResourceVm is not null)
        {
            _configVideoResourceVm.Dispose();
            _configVideoResourceVm = null;
        }

        _dewarpDisposable?.Dispose();
    }

    /// <summary>
    /// Returns null when the mode is off, which Save stores as no dewarp settings. The " (default)"
    /// label is removed from the lens type so the bare lens name is saved. All presets are
    /// included, and HomePreset is the id of the first one flagged home, or null if none is.
    /// </summary>
    private DewarpSettingsModel? GetDewarpSettingsModel()
    {
        if (!Is360ModeEnabled)
        {
            return null;
        }

        return new DewarpSettingsModel
        {
            Provider = Provider,
            LensType = LensType?.Replace(DefaultString, ""),
            Presets = Get360PresetsModel(Presets.ToList()),
            Mounting = Mounting,
            HomePreset = Presets.FirstOrDefault(item => item.IsHomePreset)?.Id
        };
    }

    /// <summary>
    /// Same as the saved model, but Presets holds only the selected preset, or is empty with no
    /// selection, so the player gets just the view to draw.
    /// </summary>
    private DewarpSettingsModel? GetPlayerDewarpSettingsModel()
    {
        if (!Is360ModeEnabled)
        {
            return null;
        }

        return new DewarpSettingsModel
        {
            Provider = Provider, LensType = LensType?.Replace(DefaultString, ""),
            Presets = SelectedPreset is null ? new List<DewarpPresets>() : Get360PresetsModel([SelectedPreset]),
            Mounting = Mounting,
            HomePreset = Presets.FirstOrDefault(item => item.IsHomePreset)?.Id
        };
    }

    /// <summary>
    /// Numeric ids must parse to a positive integer, otherwise "-1" is stored: "5" stays "5", while
    /// "-" and "0" become "-1". A blank position is replaced by a fixed default position string.
    /// </summary>
    private List<DewarpPresets> Get360PresetsModel(List<DewarpPresetVm> presets)
    {
        return presets.Select(v => new DewarpPresets
        {
            Id = v.Id,
            Name = v.Name,
            NumericId = int.TryParse(v.NumericId, out var numericId) && numericId > 0 ? v.NumericId : "-1",
            Display = v.Display,
            Position =
                string.IsNullOrWhiteSpace(v.Position)
                    ? "0.000000,0.000000,179.000000,90.000000,70.000000,90.000000,180.000000,70.000000,90.000000,-90.000008,70.000000,90.000000"
                    : v.Position
        }).ToList();
    }

    /// <summary>
    /// Each returned orientation becomes "pan,tilt,zoom", and these are joined by commas. For
    /// example, (10,20,30) and (40,50,60) give "10,20,30,40,50,60". Null is returned when no
    /// resource VM is attached or the service returns nothing.
    /// </summary>
    private async Task<string?> GetDewarpSettings(ViewType viewType)
    {
        if (_configVideoResourceVm is not null)
        {
            var orientation = await _videoChannelService.GetDewarpPayload(_configVideoResourceVm.SessionId, viewType, 2000);

            if (orientation is not null)
            {
                return string.Join(",",
                    orientation.Select(v => $"{v.Pan},{v.Tilt},{v.Zoom}").ToList());
            }
        }

        return null;
    }
}

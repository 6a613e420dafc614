/*
 * Presents the day/night (IR cut filter) part of a picture setting as editable child items.
 * LoadModel builds those items from the options model and the loaded values, subscribes to their
 * ValueChanged events and copies their values into this section's properties. Vm_ValueChanged
 * keeps the properties in step with the items, enables the boundary items only while the mode is
 * "ON", and runs SaveCommand except during Reset. GetModel builds a new DayNight from the
 * properties, falling back to loaded values where an item is missing or the mode is not "ON".
 * RegisterProp records baselines for change tracking, and ResetChangeStatus writes the current
 * properties back into the loaded model.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

public class DayNightSectionVm : PictureSettingSectionVm
{
    private double? _boundaryOffset;
    private MinMaxVm _boundaryOffsetVm;
    private string _boundaryType;
    private ListValueVm _boundaryTypeVm;
    private string _irCutFilterMode;
    private ListValueVm _irCutFilterModeVm;
    private PictureSettingOptionsModel _pictureSettingOptions;
    private PictureSettingModel _pictureSettingValue;
    /// <summary>
    /// Set to true only for the duration of Reset, so the ValueChanged events that ResetValue
    /// raises do not trigger SaveCommand.
    /// </summary>
    private bool _suppressNotification;

    public DayNightSectionVm()
    {
        TitleKey = "day_night";
    }

    public double? BoundaryOffset
    {
        get => _boundaryOffset;
        set => SetProperty(ref _boundaryOffset, value);
    }

    public string BoundaryType
    {
        get => _boundaryType;
        set => SetProperty(ref _boundaryType, value);
    }

    public string IRCutFilterMode
    {
        get => _irCutFilterMode;
        set => SetProperty(ref _irCutFilterMode, value);
    }

    public override void Dispose()
    {
        // Unsubscribes before clearing so the child items no longer call back into this section.
        Items.ForEach(v => v.ValueChanged -= Vm_ValueChanged);
        Items.Clear();
        base.Dispose();
    }

    public override object GetModel(PictureSettingModel pictureSetting)
    {
        // Yields null when the loaded setting has no DayNight. An auto-adjustment list is built
        // only if the loaded first entry is non-null, and it then holds exactly one entry whose
        // ResponseTime is copied unchanged.
        var daynight = _pictureSettingValue?.DayNight is DayNight v
            ? new DayNight
            {
                IRCutFilterMode = _irCutFilterModeVm is not null ? IRCutFilterMode : v.IRCutFilterMode,
                IRCutFilterAutoAdjustment = v.IRCutFilterAutoAdjustment?.FirstOrDefault() is
                    IRCutFilterAutoAdjustment
                    ? new List<IRCutFilterAutoAdjustment>
                    {
                        new()
                        {
                            // Edited boundary values are used only while the mode is "ON". For
                            // example, with the mode "OFF", the loaded BoundaryType is kept even
                            // if the user changed it earlier.
                            BoundaryType = _boundaryTypeVm is not null && IRCutFilterMode == "ON"
                                ? BoundaryType
                                : v.IRCutFilterAutoAdjustment?.FirstOrDefault()?.BoundaryType,
                            BoundaryOffset = _boundaryOffsetVm is not null && IRCutFilterMode == "ON"
                                ? BoundaryOffset
                                : v.IRCutFilterAutoAdjustment?.FirstOrDefault()?.BoundaryOffset,
                            ResponseTime = v.IRCutFilterAutoAdjustment?.FirstOrDefault()?.ResponseTime
                        }
                    }
                    : null
            }
            : null;

        // With a null pictureSetting, the result is only returned and not stored.
        if (pictureSetting is not null)
        {
            pictureSetting.DayNight = daynight;
        }

        return daynight;
    }

    public override void LoadModel(object pictureSettingOptions, object pictureSetting)
    {
        _pictureSettingOptions = pictureSettingOptions as PictureSettingOptionsModel;
        _pictureSettingValue = pictureSetting as PictureSettingModel;
        var hasActiveValues = false;

        // The boundary items depend on this: with no IR modes in the options, the section gets no
        // items at all.
        if (_pictureSettingOptions?.DayNight?.IRCutFilterModes is { Count: > 0 })
        {
            _irCutFilterModeVm = SettingSectionHelper.GetListValueVm("ir_cut_filter_mode",
                _pictureSettingOptions?.DayNight?.IRCutFilterModes, _pictureSettingValue?.DayNight?.IRCutFilterMode);
            _irCutFilterModeVm.ValueChanged += Vm_ValueChanged;
            IRCutFilterMode = _irCutFilterModeVm.Value;
            Items.Add(_irCutFilterModeVm);
            hasActiveValues = _irCutFilterModeVm is not null;
        }

        // The boundary type and offset items are created only after the mode item exists.
        if (hasActiveValues)
        {
            _boundaryTypeVm = SettingSectionHelper.GetListValueVm("ir_Cut_Filter_Auto_Adjustment_BoundaryType",
                _pictureSettingOptions?.DayNight?.BoundaryType,
                _pictureSettingValue?.DayNight?.IRCutFilterAutoAdjustment?.FirstOrDefault()?.BoundaryType);
            _boundaryTypeVm.ValueChanged += Vm_ValueChanged;
            BoundaryType = _boundaryTypeVm.Value;
            Items.Add(_boundaryTypeVm);
        }

        if (hasActiveValues)
        {
            _boundaryOffsetVm = SettingSectionHelper.GetMinMaxVm("ir_Cut_Filter_Auto_Adjustment_BoundaryOffset",
                _pictureSettingOptions?.DayNight?.BoundaryOffset,
                _pictureSettingValue?.DayNight?.IRCutFilterAutoAdjustment?.FirstOrDefault()?.BoundaryOffset);
            _boundaryOffsetVm.ValueChanged += Vm_ValueChanged;
            BoundaryOffset = _boundaryOffsetVm.Value;
            Items.Add(_boundaryOffsetVm);
        }

        // With no items, IsStateValid is left unchanged and no change tracking is registered.
        if (Items.Any())
        {
            IsStateValid = true;

            // Every item except the mode item is enabled only when the mode is "ON" and the item
            // reports CanEnable.
            Items.Where(v => v != _irCutFilterModeVm).ToList()
                .ForEach(v => v.IsEnabled = IRCutFilterMode == "ON" && v.CanEnable);
            RegisterProp();
        }
    }

    public override void RegisterProp()
    {
        // The current values are captured as baselines, and each lambda compares its baseline with
        // the live property. Boundary changes count as changes only while the mode is "ON".
        var irCutFilterMode = _irCutFilterMode;

        base.RegisterProp(nameof(IRCutFilterMode), () => irCutFilterMode != IRCutFilterMode);

        var boundaryType = _boundaryType;

        base.RegisterProp(nameof(BoundaryType),
            () => IRCutFilterMode == "ON" && boundaryType != BoundaryType);

        var boundaryOffset = _boundaryOffset;

        base.RegisterProp(nameof(BoundaryOffset),
            () => IRCutFilterMode == "ON" && boundaryOffset != BoundaryOffset);
    }

    public override void Reset()
    {
        _suppressNotification = true;
        _irCutFilterModeVm?.ResetValue(_pictureSettingValue?.DayNight?.IRCutFilterMode);
        _boundaryTypeVm?.ResetValue(_pictureSettingValue?.DayNight?.IRCutFilterAutoAdjustment?.FirstOrDefault()
            ?.BoundaryType);
        // When no offset was loaded, the offset item is reset to 0.
        _boundaryOffsetVm?.ResetValue(_pictureSettingValue?.DayNight?.IRCutFilterAutoAdjustment?.FirstOrDefault()
            ?.BoundaryOffset ?? 0);
        _suppressNotification = false;
    }

    public override void ResetChangeStatus()
    {
        // Writes the edited values into the loaded model, so later GetModel fallbacks and Reset
        // use them as the new baseline.
        if (_pictureSettingValue?.DayNight is DayNight dayNight)
        {
            dayNight.IRCutFilterMode = IRCutFilterMode;
        }

        // Only the first auto-adjustment entry is updated, as in LoadModel and GetModel.
        var autoAdjustment = _pictureSettingValue?.DayNight?.IRCutFilterAutoAdjustment?.FirstOrDefault();

        if (autoAdjustment is not null)
        {
            autoAdjustment.BoundaryType = BoundaryType;
            autoAdjustment.BoundaryOffset = BoundaryOffset;
        }

        base.ResetChangeStatus();
    }

    private void Vm_ValueChanged(object sender, object value)
    {
        if (sender is BindableBaseVm vm)
        {
            switch (vm.TitleKey)
            {
                case "ir_cut_filter_mode":
                    // Reset restores null when the loaded settings have no day/night value.
                    IRCutFilterMode = value?.ToString();
                    // Re-evaluates which boundary items are enabled, because this depends on the
                    // new mode.
                    Items.Where(v => v != _irCutFilterModeVm).ToList()
                        .ForEach(v => v.IsEnabled = IRCutFilterMode == "ON" && v.CanEnable);
                    // Raised because the boundary change predicates registered in RegisterProp
                    // also read IRCutFilterMode.
                    RaisePropertyChanged(nameof(BoundaryType));
                    RaisePropertyChanged(nameof(BoundaryOffset));
                    break;
                case "ir_Cut_Filter_Auto_Adjustment_BoundaryType":
                    BoundaryType = value?.ToString();
                    break;
                case "ir_Cut_Filter_Auto_Adjustment_BoundaryOffset":
                    BoundaryOffset = (double)value;
                    break;
            }

            // Outside Reset, every item change is saved immediately.
            if (!_suppressNotification)
            {
                SaveCommand?.Execute();
            }
        }
    }
}

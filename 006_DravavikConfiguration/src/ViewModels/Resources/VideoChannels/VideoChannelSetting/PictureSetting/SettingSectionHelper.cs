/*
 * Builds picture-setting view models from raw option data and decides for each whether its control
 * should be enabled. List options are wrapped in ListValueIntVm or ListValueVm, and numeric ranges
 * are wrapped in MinMaxVm. Each factory computes an enabled flag and passes it to the constructor.
 * The list view model constructors set both CanEnable and IsEnabled from that flag. A set of
 * string constants names the individual settings and modes.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;

public class SettingSectionHelper
{
    #region Description

    public const string BacklightCompensation = "backlight_compensation";
    public const string Brightness = "brightness";
    public const string CbGain = "cb_gain";
    public const string ColorSaturation = "color_saturation";
    public const string Contrast = "contrast";
    public const string CrGain = "cr_gain";
    public const string DayNight = "day_night";
    public const string DefaultSpeed = "defaultSpeed";
    public const string Defogging = "defogging";
    public const string Exposure = "exposure";
    public const string ExposureTime = "exposureTime";
    public const string FarLimit = "farLimit";
    public const string Focus = "focus";
    public const string Gain = "gain";
    public const string ImageRotation = "image_rotation";
    public const string ImageStabilizationSettings = "image_stabilization_settings";
    public const string IrCutFilterAutoAdjustmentBoundaryOffset = "ir_Cut_Filter_Auto_Adjustment_BoundaryOffset";
    public const string IrCutFilterAutoAdjustmentBoundaryType = "ir_Cut_Filter_Auto_Adjustment_BoundaryType";
    public const string IrCutFilterMode = "ir_cut_filter_mode";
    public const string Iris = "iris";
    public const string Level = "level";
    public const string Manual = "MANUAL";
    public const string MaxExposureTime = "maxExposureTime";
    public const string MaxGain = "maxGain";
    public const string MaxIris = "maxIris";
    public const string MinExposureTime = "minExposureTime";
    public const string MinGain = "minGain";
    public const string MinIris = "minIris";
    public const string Mode = "mode";
    public const string NearLimit = "nearLimit";
    public const string NoiseReduction = "noise_reduction";
    public const string On = "ON";
    public const string Priorities = "priorities";
    public const string RotateImage = "rotate_image";
    public const string Sharpness = "sharpness";
    public const string ToneCompensation = "tone_compensation";
    public const string VisualSettings = "visual_settings";
    public const string WhiteBalance = "white_balance";
    public const string WideDynamicRange = "wide_dynamic_range";

    #endregion

    public static ListValueIntVm GetListValueIntVm(string key, List<int> list, int? value)
    {
        // Enables the list when it has more than one option or when the current value is not among
        // its options, and a null value counts as 0. For example, [5] with 5 gives false, while
        // [5] with 3 or [5,10] with 5 gives true, and a null list always gives false.
        var showListValue = (list != null && !list.Contains(value ?? 0)) || (list != null && list.Count > 1);

        return new ListValueIntVm(key, list, value ?? 0, showListValue);
    }

    public static ListValueVm GetListValueVm(string key, List<string> list, string value)
    {
        // Uses the same rule for strings, except that a null value is looked up as it is rather
        // than replaced.
        var showListValue = (list != null && !list.Contains(value)) || (list != null && list.Count > 1);

        return new ListValueVm(key, list, value, showListValue);
    }

    public static MinMaxVm GetMinMaxVm(string key, MinMaxModel minMax, double? value)
    {
        // Shows the slider only when a value and both bounds are present and Min is strictly below
        // Max, so Min 0 and Max 100 give true, while Min = Max = 10 gives false.
        var showSlider = value != null && minMax?.Min != null && minMax.Max != null && minMax.Min < minMax.Max;
        return new MinMaxVm(key, minMax?.Min.GetValueOrDefault(), minMax?.Max.GetValueOrDefault(), value ?? 0d, showSlider);
    }
}

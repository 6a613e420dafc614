/*
 * Plain data classes that describe imaging settings, one class per settings area, all gathered
 * under PictureSettingModel. Each number is a nullable double and each mode or type is a string.
 * An unset value therefore stays null instead of becoming zero. No code here checks ranges,
 * allowed modes or consistency between fields; any such rules must be applied where these objects
 * are filled or read.
 */
namespace Dravavik.Common.Models.Configuration
{
    using System.Collections.Generic;

    public class BacklightCompensation
    {
        public double? Level { get; set; }

        public string Mode { get; set; }
    }

    public class PictureSettingModel
    {
        /// <summary>
        /// Any of these sections may be null. Consumers must therefore null-check each section
        /// before reading its fields.
        /// </summary>
        public BacklightCompensation BacklightCompensation { get; set; }

        public DayNight DayNight { get; set; }

        public Defogging Defogging { get; set; }

        public Exposure Exposure { get; set; }

        public Focus Focus { get; set; }

        public ImageStabilization ImageStabilization { get; set; }

        public NoiseReduction NoiseReduction { get; set; }

        public ToneCompensation ToneCompensation { get; set; }

        /// <summary>
        /// Typed as object, so it accepts any value, including null; nothing here limits its form.
        /// </summary>
        public object VideoSourceToken { get; set; }

        public VisualSettings VisualSettings { get; set; }

        public WhiteBalance WhiteBalance { get; set; }

        public WideDynamicRange WideDynamicRange { get; set; }
    }

    public class Exposure
    {
        public double? ExposureTime { get; set; }

        public double? Gain { get; set; }

        public double? Iris { get; set; }

        /// <summary>
        /// The Min/Max exposure, gain and iris bounds are separate nullable values. Nothing here
        /// keeps Min at or below Max, or the current value between them.
        /// </summary>
        public double? MaxExposureTime { get; set; }

        public double? MaxGain { get; set; }

        public double? MaxIris { get; set; }

        public double? MinExposureTime { get; set; }

        public double? MinGain { get; set; }

        public double? MinIris { get; set; }

        public string Mode { get; set; }

        public string Priority { get; set; }

        /// <summary>
        /// A region given by a position (X, Y) and a size (Width, Height), each of which may be
        /// null.
        /// </summary>
        public Window Window { get; set; }
    }

    public class DayNight
    {
        /// <summary>
        /// A list of adjustments rather than a single one, and the list itself can be null.
        /// </summary>
        public List<IRCutFilterAutoAdjustment> IRCutFilterAutoAdjustment { get; set; }
        public string IRCutFilterMode { get; set; }
    }

    public class IRCutFilterAutoAdjustment
    {
        public double? BoundaryOffset { get; set; }

        public string BoundaryType { get; set; }

        /// <summary>
        /// Kept as a string, not a number, matching the string Min/Max of ResponseTimeRange in the
        /// options model.
        /// </summary>
        public string ResponseTime { get; set; }
    }

    public class Window
    {
        public double? Height { get; set; }

        public double? Width { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }
    }

    public class ToneCompensation
    {
        public double? Level { get; set; }

        public string Mode { get; set; }
    }

    public class NoiseReduction
    {
        public double? Level { get; set; }
    }

    public class Defogging
    {
        public double? Level { get; set; }

        public string Mode { get; set; }
    }

    public class ImageStabilization
    {
        public double? Level { get; set; }

        public string Mode { get; set; }
    }

    public class Focus
    {
        public string AutoFocusMode { get; set; }

        public double? DefaultSpeed { get; set; }

        public double? FarLimit { get; set; }

        public double? NearLimit { get; set; }
    }

    public class WhiteBalance
    {
        /// <summary>
        /// The two gains are independent nullable values and may be set regardless of Mode.
        /// </summary>
        public double? CbGain { get; set; }

        public double? CrGain { get; set; }

        public string Mode { get; set; }
    }

    public class VisualSettings
    {
        public double? Brightness { get; set; }

        public double? ColorSaturation { get; set; }

        public double? Contrast { get; set; }

        public double? Sharpness { get; set; }
    }

    public class WideDynamicRange
    {
        public double? Level { get; set; }

        public string Mode { get; set; }
    }
}

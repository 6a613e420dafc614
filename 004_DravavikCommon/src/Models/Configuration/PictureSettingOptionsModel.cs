/*
 * Data classes that describe the allowed range or choices for each picture setting. They follow
 * the setting classes area by area, with a MinMaxModel for each number and a string list for each
 * mode. Some mode lists carry a JsonConverter attribute, so Newtonsoft.Json uses
 * CSVToListConverter when reading or writing them. The remaining lists use Newtonsoft's default
 * list handling. PictureSettingOptionsModel gathers one options object per area.
 */
namespace Dravavik.Common.Models.Configuration
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Either bound can be null, so a range may be open on one side or entirely absent.
    /// </summary>
    public class MinMaxModel
    {
        public double? Max { get; set; }

        public double? Min { get; set; }
    }

    public class BacklightCompensationOptions
    {
        public MinMaxModel Level { get; set; }

        /// <summary>
        /// This attribute applies only to this property. Each list that should go through
        /// CSVToListConverter needs its own attribute.
        /// </summary>
        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> Mode { get; set; }
    }

    /// <summary>
    /// Both limits are strings, so no numeric comparison between them is possible here.
    /// </summary>
    public class ResponseTimeRange
    {
        public string Max { get; set; }

        public string Min { get; set; }
    }

    public class DayNightOption
    {
        public MinMaxModel BoundaryOffset { get; set; }

        /// <summary>
        /// Unlike IRCutFilterModes just below, this list has no converter, so it is (de)serialized
        /// with the default list handling.
        /// </summary>
        public List<string> BoundaryType { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> IRCutFilterModes { get; set; }

        public ResponseTimeRange ResponseTimeRange { get; set; }
    }

    public class ExposureOption
    {
        public MinMaxModel ExposureTime { get; set; }

        public MinMaxModel Gain { get; set; }

        public MinMaxModel Iris { get; set; }

        public MinMaxModel MaxExposureTime { get; set; }

        public MinMaxModel MaxGain { get; set; }

        public MinMaxModel MaxIris { get; set; }

        public MinMaxModel MinExposureTime { get; set; }

        public MinMaxModel MinGain { get; set; }

        public MinMaxModel MinIris { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> Modes { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> Priorities { get; set; }
    }

    public class FocusOptions
    {
        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> AutoFocusModes { get; set; }

        public MinMaxModel DefaultSpeed { get; set; }

        public MinMaxModel FarLimit { get; set; }

        public MinMaxModel NearLimit { get; set; }
    }

    public class VisualSettingsOptions
    {
        public MinMaxModel Brightness { get; set; }

        public MinMaxModel ColorSaturation { get; set; }

        public MinMaxModel Contrast { get; set; }

        public MinMaxModel Sharpness { get; set; }
    }

    public class WideDynamicRangeOption
    {
        public MinMaxModel Level { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> Mode { get; set; }
    }

    /// <summary>
    /// Here, and in ToneCompensationOptions, Mode has no CSVToListConverter, unlike the Mode lists
    /// of the other option classes. The two formats therefore differ.
    /// </summary>
    public class DefoggingOptions
    {
        public MinMaxModel Level { get; set; }

        public List<string> Mode { get; set; }
    }

    /// <summary>
    /// Same shape as DayNightOption. The DayNight property of PictureSettingOptionsModel is typed
    /// as DayNightOption, not as this class.
    /// </summary>
    public class DayNightOptions
    {
        public MinMaxModel BoundaryOffset { get; set; }

        public List<string> BoundaryType { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> IRCutFilterModes { get; set; }

        public ResponseTimeRange ResponseTimeRange { get; set; }
    }

    public class WhiteBalanceOptions
    {
        public MinMaxModel CbGain { get; set; }

        public MinMaxModel CrGain { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> Mode { get; set; }
    }

    public class ImageStabilizationOptions
    {
        public MinMaxModel Level { get; set; }

        [JsonConverter(typeof(CSVToListConverter))]
        public List<string> Mode { get; set; }
    }

    public class NoiseReductionOptions
    {
        public MinMaxModel Level { get; set; }
    }

    public class ToneCompensationOptions
    {
        public MinMaxModel Level { get; set; }

        public List<string> Mode { get; set; }
    }

    /// <summary>
    /// Each area may be null, and consumers should null-check before reading a range or mode list.
    /// </summary>
    public class PictureSettingOptionsModel
    {
        public BacklightCompensationOptions BacklightCompensation { get; set; }

        public DayNightOption DayNight { get; set; }

        public DefoggingOptions Defogging { get; set; }

        public ExposureOption Exposure { get; set; }

        public FocusOptions Focus { get; set; }

        public ImageStabilizationOptions ImageStabilization { get; set; }

        public NoiseReductionOptions NoiseReduction { get; set; }

        public ToneCompensationOptions ToneCompensation { get; set; }

        public VisualSettingsOptions VisualSettings { get; set; }

        public WhiteBalanceOptions WhiteBalance { get; set; }

        public WideDynamicRangeOption WideDynamicRange { get; set; }
    }
}

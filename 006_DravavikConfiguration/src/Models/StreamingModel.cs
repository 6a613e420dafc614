/*
 * Describes the settings a stream supports. Each Options entry gives one encoding with its
 * quality, bitrate and GOV length ranges, its resolutions, frame rates and profiles, and whether
 * constant bitrate is supported. StreamingOptions and CompatibleStreamingOption group such
 * entries, the latter under an OptionId, and OptionSettingsUpdateModel pairs an OptionId with new
 * settings. Audio options list bit rates and sample rates per encoding type.
 */
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class BitrateRange
{
    public int Max { get; set; }
    public int Min { get; set; }
}

public class GovLengthRange
{
    public int Max { get; set; }
    public int Min { get; set; }
}

public class Options
{
    public string Encoding { get; set; }
    /// <summary>
    /// QualityRange has double bounds, while the bitrate and GOV length ranges use int.
    /// </summary>
    public QualityRange QualityRange { get; set; }
    public List<ResolutionsAvailable> ResolutionsAvailable { get; set; }
    public BitrateRange BitrateRange { get; set; }
    public GovLengthRange GovLengthRange { get; set; }
    /// <summary>
    /// Frame rates are doubles, so fractional rates can be listed.
    /// </summary>
    public List<double> FrameRates { get; set; }
    public bool ConstantBitRateSupported { get; set; }
    public List<string> Profiles { get; set; }
}

public class QualityRange
{
    public double Max { get; set; }
    public double Min { get; set; }
}

public class ResolutionsAvailable
{
    public int Height { get; set; }
    public string Type { get; set; }
    public int Width { get; set; }
}

public class StreamingOptions
{
    public List<Options> Options { get; set; }
}

public class AudioStreamingOptions
{
    public List<ASOptions> Options { get; set; }
}

public class ASOptions{
    public List<int> BitRateList { get; set; }
    public AudioEncodings EncodingType { get; set; }
    public List<int> SampleRateList { get; set; }
}

public class CompatibleStreamingOption
{
    public Guid OptionId { get; set; }
    public List<Options> Options { get; set; }
}

public class OptionSettingsUpdateModel
{
    public Guid OptionId { get; set; }
    public OptionSettings OptionSettings { get; set; }
}

/// <summary>
/// CommunicationProtocol serializes as the StreamProtocol name through StringEnumConverter.
/// </summary>
public class StreamComProtocol
{
    /// <summary>
    /// Gets or sets the communication protocol used in domain. (for virtual input),
    /// Communication Protocol also uses in Stream Option Audio Settings (for Backchannel source)
    /// in stream transport options
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public StreamProtocol CommunicationProtocol { get; set; }
}

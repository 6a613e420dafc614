/*
 * Plain settable record of encoding options, where Name starts empty, BitRateLimit starts at zero
 * and Encoding starts null.
 */
using Newtonsoft.Json;

namespace Dravavik.Configuration.Models;

public class OptionSettings
{
    public int BitRateLimit { get; set; } = 0;
    public bool Enabled { get; set; }
    public bool ConstantBitRate { get; set; }
    public string Encoding { get; set; }
    public int FPS { get; set; }
    public int GopSize { get; set; }
    /// <summary>
    /// With Json.NET, a null EncodingProfile is left out of the written JSON, and a JSON null read
    /// for it is skipped, so it keeps its default null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? EncodingProfile { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Quality { get; set; }
    public int ResolutionX { get; set; }
    public int ResolutionY { get; set; }
}

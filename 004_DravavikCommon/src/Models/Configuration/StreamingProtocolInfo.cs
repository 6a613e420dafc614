/*
 * Holds the live and playback stream protocols, both written to JSON as enum names rather than
 * numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.Configuration
{
    public class StreamingProtocolInfo
    {
        [JsonConverter(typeof(StringEnumConverter))] public StreamProtocol Live { get; set; }
        [JsonConverter(typeof(StringEnumConverter))] public StreamProtocol Playback { get; set; }
    }
}

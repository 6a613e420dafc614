/*
 * Keep-alive reply that carries a token and the server's local time, UTC time and time zone. Its
 * token timeout is read through a custom TimeSpan converter.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Models
{
    public class KeepAliveResponse
    {
        public string Token { get; set; }
        public SystemTime SystemTime { get; set; }
        [JsonConverter(typeof(TimeSpanConverter))]
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public TimeSpan TokenTimeout { get; set; }
    }
    public class SystemTime
    {
        public DateTime LocalTime { get; set; }
        public string TimeZone { get; set; }
        public DateTime UtcTime { get; set; }
    }
}

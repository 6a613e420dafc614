/*
 * Describes a network endpoint by host, port, secured flag and IP version. The version is
 * serialized as its enum name rather than as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Models
{
    public class EndPoint
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool Secured { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public IpVersion Version { get; set; }
        /// <summary>
        /// Copies all four fields into a new instance.
        /// </summary>
        public EndPoint Clone()
        {
            return new EndPoint
            {
                Host = Host,
                Port = Port,
                Secured = Secured,
                Version = Version
            };
        }
    }
}

/*
 * Login reply that carries session, token, client and server ids, password-policy flags and the
 * user. Status and each LstPswdStatus element are read and written as enum names, and TokenTimeout
 * passes through a custom TimeSpan converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.Models
{
    public class LoginResponse
    {
        public string AppServerId { get; set; }
        public string AuthenticationAuthority { get; set; }
        public string ClientIP { get; set; }
        public string ClientHostName { get; set; }
        public bool IsEnforceComplexPwd { get; set; }
        [JsonProperty("LstPswdStatus", ItemConverterType = typeof(StringEnumConverter))]
        public LastPasswordStatus[] LstPswdStatus { get; set; }//array
        public string RedundancyAppServerId { get; set; }
        public string SessionId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public Status Status { get; set; }
        public string Token { get; set; }
        [JsonConverter(typeof(TimeSpanConverter))]
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public TimeSpan TokenTimeout { get; set; }
        public User User { get; set; }
    }
}

/*
 * Holds a username and a password, and Json.NET leaves out either field when it is null.
 */
using Newtonsoft.Json;

namespace Dravavik.Common.Models
{
    public class Credentials
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }

        /// <summary>
        /// Returns a new instance with the same two strings, so setting fields on the copy leaves
        /// the source unchanged.
        /// </summary>
        public Credentials Clone()
        {
            return new Credentials
            {
                Password = Password,
                Username = Username
            };
        }
    }
}

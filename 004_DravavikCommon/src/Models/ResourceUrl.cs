/*
 * Describes a URL resource: its link, description, visibility and enabled flags, permissions,
 * icons, allowed content and refresh interval.
 */
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Enums;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Dravavik.Common.Models
{
    public class ResourceUrl
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public ChangeIcon[] ChangeIcon { get; set; }
        public UrlContent[] AllowedContent { get; set; }
        public string Description { get; set; }
        public string EncoderOrder { get; set; }
        public bool Enabled { get; set; }
        public bool Fixed { get; set; }
        public bool Visible { get; set; }
        public ResourceType ResourceType { get; set; }
        public ResourcePermission[] Permissions { get; set; }
        /// <summary>
        /// Read and written through StringToArrayConverter instead of the default array handling.
        /// </summary>
        [JsonConverter(typeof(StringToArrayConverter))]
        public ResourcePermission[] RestrictedPermissions { get; set; }
        public long? ShortcutNumber { get; set; }
        public string UrlLink { get; set; }
        /// <summary>
        /// Converted through TimeSpanConverter, and this property's own TypeNameHandling setting
        /// overrides the serializer's setting for this member only.
        /// </summary>
        [JsonConverter(typeof(TimeSpanConverter))]
        [JsonProperty(TypeNameHandling = TypeNameHandling.All)]
        public TimeSpan RefreshInterval { get; set; }
    }
}

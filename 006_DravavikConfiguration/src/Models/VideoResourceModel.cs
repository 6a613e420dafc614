/*
 * Shape of a video resource with its device, NVR, streams, masks, linked audio and snapshot URI.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Models
{
    public class VideoResourceModel
    {
        public ChangeIcon[] ChangeIcon { get; set; }
        public string Description { get; set; }
        public string DeviceId { get; set; }
        public string DewarpSettings { get; set; }
        public bool Enabled { get; set; }
        public string EncoderOrder { get; set; }
        public bool Fixed { get; set; }
        public bool HasPTZ { get; set; }
        public string Id { get; set; }
        public LinkedResource[] LinkedAudioResources { get; set; }

        /// <summary>
        /// Only this property ignores nulls, so Newtonsoft omits it from output when it is null,
        /// while every other null property is written as null under default settings.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public LinkedResource[] LinkedAudioOutResources { get; set; }
        public MaskData[] Masks { get; set; }
        public string Name { get; set; }
        public string NvrId { get; set; }
        public string ResourceType { get; set; }
        public bool SecuredStreaming { get; set; }
        /// <summary>
        /// Nullable long, so a missing shortcut stays null rather than becoming zero.
        /// </summary>
        public long? ShortcutNumber { get; set; }
        public string SnapshotUri { get; set; }
        public List<string> SourceProperties { get; set; }
        public string[] StreamIds { get; set; }
        public bool Visible { get; set; }


    }
}

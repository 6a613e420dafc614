/*
 * Holds a lens's dewarp setup: mounting, lens type, provider, an optional home preset id and a
 * list of presets. Each preset has a display view, a position and attached resource data.
 */
using Dravavik.Common.Models.Enums;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models
{
    public class DewarpSettingsModel
    {
        public Guid? HomePreset { get; set; }
        public string LensType { get; set; }
        /// <summary>
        /// Bound to the JSON key "Moutning" exactly as spelled here, and written as the enum
        /// member's name rather than its number.
        /// </summary>
        [JsonProperty("Moutning"), JsonConverter(typeof(StringEnumConverter))]
        public MountPosType Mounting { get; set; }
        public List<DewarpPresets> Presets { get; set; }
        public string Provider { get; set; }
    }

    public class DewarpPresets
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string NumericId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ViewType Display { get; set; }
        public string Position { get; set; }
        public ResourceModel Data { get; set; }
    }
}

/*
 * Describes a mask over a view: its type, colour and pixel size, and a rectangular area given by
 * its four edge values.
 */
using Dravavik.Common.Models.Enums;
using Newtonsoft.Json;
using System;

namespace Dravavik.Common.Models
{
    public class MaskData
    {
        public string Color { get; set; }
        public Guid Id { get; set; }
        /// <summary>
        /// Read and written as the enum member's name, not its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MaskType MaskType { get; set; }
        public string Name { get; set; }
        public float PixelSize { get; set; }
        public MaskArea Area { get; set; }
    }

    public class MaskArea
    {
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
    }
}

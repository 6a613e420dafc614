/*
 * Describes map content as a tree: each MapItem has a type and data, and that data can hold
 * further MapItems. Extra drawing options arrive as a JSON string in PropertyBag and are parsed
 * into PropertyBagDetails the first time they are read.
 */
using Dravavik.Common.Models.Enums;
using Newtonsoft.Json;
using System;

namespace Dravavik.Common.Models
{
    public class MapItem
    {
        public MapItemObjectType Type { get; set; }
        public MapItemData Data { get; set; }
    }
    public class MapItemData
    {
        public Guid ImageId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public MapItem[] MapItems { get; set; }
        public MapItemType MapItemType { get; set; }
        public string PropertyBag { get; set; }
        public string ResourceId { get; set; }
        public float? Rotation { get; set; }
        public float? Scale { get; set; }
        public string Text { get; set; }

        private PropertyBagDetails _propertyBagDetails;
        public PropertyBagDetails PropertyBagDetails
        {
            // Parses at most once and then returns the cached result, so later changes to
            // PropertyBag are not picked up. While PropertyBag is null the getter returns null and
            // tries again on the next read, and malformed JSON throws from this getter.
            get
            {
                if (_propertyBagDetails == null && PropertyBag != null)
                {
                    _propertyBagDetails = JsonConvert.DeserializeObject<PropertyBagDetails>(PropertyBag);
                }
                return _propertyBagDetails;
            }
        }
    }

    public class PropertyBagDetails
    {
        public float? Rotation { get; set; }
        public bool Flip { get; set; }
        public bool Flop { get; set; }
        public object ScaleValue { get; set; }
        public object ScaleCoords { get; set; }
        public string DespFonts { get; set; }
        public string DespFontColor { get; set; }
        public Guid Id { get; set; }
        public string Description { get; set; }
        public string Fill { get; set; }
        public string Shape { get; set; }

    }
}

/*
 * Defines a map preset type that has no properties and only an empty constructor.
 */
namespace Dravavik.Common.Models.Map
{
    public class MapPreset
    {
        public MapPreset()
        {
        }
    }
}

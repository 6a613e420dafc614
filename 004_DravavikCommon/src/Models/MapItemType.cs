/*
 * Map item kinds in the same order as MapItemObjectType, so Image, Polygon and Text share numbers
 * 0 to 2.
 */
namespace Dravavik.Common.Models;

public enum MapItemType
{
    Image,
    Polygon,
    Text,
}

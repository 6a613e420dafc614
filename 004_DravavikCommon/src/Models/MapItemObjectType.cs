/*
 * Object kinds of map items; MapItemImage is 0 and so the default.
 */
namespace Dravavik.Common.Models;

public enum MapItemObjectType
{
    MapItemImage,
    MapItemPolygon,
    MapItemText
}

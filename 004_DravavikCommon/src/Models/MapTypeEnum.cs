/*
 * Map backdrop source: a plain image (0, the default) or a map service.
 */
namespace Dravavik.Common.Models;

public enum MapTypeEnum
{
    Image,
    MapService,
}

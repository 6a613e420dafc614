/*
 * Stream resolution choice; HighRes is 0 and therefore the default.
 */
namespace Dravavik.Common.Models;

public enum StreamOptions
{
    HighRes,
    LowRes
}

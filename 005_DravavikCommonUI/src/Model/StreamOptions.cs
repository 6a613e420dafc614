/*
 * Two stream choices; HighRes is 0 and so the default.
 */
namespace Dravavik.Common.UI.Model;

public enum StreamOptions
{
    HighRes,
    LowRes
}

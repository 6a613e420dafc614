/*
 * Categories of player messages; Command is 0 and so the default.
 */
namespace Dravavik.Common.Models.Player
{
    public enum MessageTypes
    {
        Command,
        Notification,
        Error,
        VideoInfo,
        CurrentPositionChanged,
        ResolutionInfo
    }
}

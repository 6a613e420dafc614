/*
 * Six message kinds numbered from 0; Command is the default.
 */
namespace Dravavik.Common.UI.Helpers;

public enum MessageTypes
{
    Command,
    Notification,
    Error,
    VideoInfo,
    CurrentPositionChanged,
    ResolutionInfo
}

/*
 * Alarm video mode; PLAYBACK is 0, so it is the default value.
 */
namespace Dravavik.Common.Models.Alarms;

public enum VideoModeType
{
    PLAYBACK,
    LIVE,
    Unknown
}

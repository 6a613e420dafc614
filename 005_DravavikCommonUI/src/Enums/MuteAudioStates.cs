/*
 * Three mute states with explicit values; Unmute is 0, the default.
 */
namespace Dravavik.Common.UI.Enums;

public enum MuteAudioStates
{
    Unmute = 0,
    ManualMute = 1,
    ExportMute=2
}

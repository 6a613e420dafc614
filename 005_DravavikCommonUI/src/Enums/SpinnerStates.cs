/*
 * Run states of a spinner: stopped, started, paused or resumed.
 */
namespace Dravavik.Common.UI.Enums
{
    public enum SpinnerStates
    {
        Stop,Start,Pause,Resume
    }
}

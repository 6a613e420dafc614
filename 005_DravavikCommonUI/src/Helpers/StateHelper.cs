namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// A layout cell's resize request. None is the resting state; ToggleState always gives a value
/// other than the one passed, so a bound property changes on every toggle.
/// </summary>
public sealed class StateHelper
{
    public static readonly StateHelper None = new();
    private static readonly StateHelper First = new();
    private static readonly StateHelper Second = new();

    private StateHelper()
    {
    }

    public static StateHelper ToggleState(StateHelper state) => state == First ? Second : First;
}

namespace Dravavik.Common.Helpers;

/// <summary>
/// The window states a screen steps through, as a ring: Create starts it, each Next adds the state
/// that follows, and Finish joins the last state back to the first and returns the first.
/// </summary>
public class ResizableStateChain
{
    private readonly ResizableStateChain _first;

    private ResizableStateChain(WinState state, ResizableStateChain first)
    {
        State = state;
        _first = first ?? this;
    }

    public WinState State { get; }

    public ResizableStateChain NextState { get; private set; }

    public static ResizableStateChain Create(WinState state) => new(state, null);

    public ResizableStateChain Next(WinState state)
    {
        NextState = new ResizableStateChain(state, _first);
        return NextState;
    }

    public ResizableStateChain Finish()
    {
        NextState = _first;
        return _first;
    }

    /// <summary>
    /// The link holding this state, or null when the chain has none.
    /// </summary>
    public ResizableStateChain Find(WinState state)
    {
        var link = _first;
        do
        {
            if (link.State == state) return link;
            link = link.NextState;
        } while (link != null && link != _first);

        return null;
    }
}

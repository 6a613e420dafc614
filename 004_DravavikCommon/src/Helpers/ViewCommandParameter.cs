namespace Dravavik.Common.Helpers;

/// <summary>
/// The pair a view hands to a view-model command: what was acted on (Item1) and with what or
/// where (Item2), for instance a detached view and its window, or a grid and a dropped resource.
/// </summary>
public class ViewCommandParameter<T1, T2>
{
    public T1 Item1 { get; set; }
    public T2 Item2 { get; set; }
}

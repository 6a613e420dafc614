using Prism.Events;

namespace Dravavik.Search.Module;

/// <summary>
/// Published before the tab returns to the thumbnail search, so that searches clear their state.
/// </summary>
public class ResetSearchEvent : PubSubEvent
{
}

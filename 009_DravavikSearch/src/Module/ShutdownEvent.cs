using Prism.Events;

namespace Dravavik.Search.Module;

/// <summary>
/// Published when the application shuts down; search views treat it as a logout.
/// </summary>
public class ShutdownEvent : PubSubEvent
{
}

using Prism.Events;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// Asks the master monitoring window to place a resource in its current tab.
/// </summary>
public class ResourceActionRequestEvent : PubSubEvent<ResourceActionModel>
{
}

using System;
using Prism.Navigation.Regions;

namespace Dravavik.Search.Module;

/// <summary>
/// A region navigation confirmation that the search tab can also ask without a navigation
/// context, when it switches between its own search views.
/// </summary>
public interface IConfirmCustomNavigationRequest : IConfirmNavigationRequest
{
    void ConfirmNavigationRequest(Action<bool> continuationCallback);
}

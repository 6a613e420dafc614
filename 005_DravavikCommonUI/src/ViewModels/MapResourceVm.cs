using System;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A map tile. The map control shows the resources placed on the map and highlights the one an
/// alarm or action names.
/// </summary>
public class MapResourceVm : ResourceVm
{
    private bool _showPlayerOnMap = true;
    /// <summary>Whether a camera clicked on the map opens its player.</summary>
    public bool ShowPlayerOnMap { get => _showPlayerOnMap; set => SetProperty(ref _showPlayerOnMap, value); }

    private bool _canShowViewOption = true;
    public bool CanShowViewOption { get => _canShowViewOption; set => SetProperty(ref _canShowViewOption, value); }

    private bool _canNavigateToLinkedHighlight = true;
    public bool CanNavigateToLinkedHighlight { get => _canNavigateToLinkedHighlight; set => SetProperty(ref _canNavigateToLinkedHighlight, value); }

    private Guid? _highlightedResourceId;
    /// <summary>The resource the map control highlights.</summary>
    public Guid? HighlightedResourceId { get => _highlightedResourceId; set => SetProperty(ref _highlightedResourceId, value); }

    public void HighlightOnMap(Guid resourceId) => HighlightedResourceId = resourceId;

    /// <summary>The map's file on the server, with the login token, which the map control loads.</summary>
    public string Url { get; private set; }

    public override void Build()
    {
        base.Build();
        Url = Resolve<IGenericService>()?.GetStaticMapUrl(ResourceModel.Id.ToString());
    }
}

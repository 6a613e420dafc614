using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Extensions;

public static class ResourceVmExtensions
{
    /// <summary>
    /// Whether the tile shows a playback-only resource (a removed channel).
    /// </summary>
    public static bool IsSpecialGroupCategory(this ResourceVm resourceVm) => resourceVm?.ResourceModel?.IsRemovedChannel() ?? false;
}

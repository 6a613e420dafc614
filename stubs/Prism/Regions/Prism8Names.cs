// Stand-in for Prism (not served here), written from the project's callers. Some of the project's
// files name the region types under the older Prism.Regions namespace (010's Bootstrapper resolves
// IRegionManager, 007's ActivitItemVm builds NavigationParameters); these two names lead them to the
// same types as the Prism.Navigation.Regions and Prism.Navigation files use.
namespace Prism.Regions
{
    /// <summary>The region manager; resolves to the same instance as Prism.Navigation.Regions.IRegionManager.</summary>
    public interface IRegionManager : Prism.Navigation.Regions.IRegionManager
    {
    }

    public class NavigationParameters : Prism.Navigation.NavigationParameters
    {
    }
}

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// A resource item of a digital input or relay output, whose condition is its active state.
    /// </summary>
    public class ResourceActiveItem : ResourceItem
    {
    }
}

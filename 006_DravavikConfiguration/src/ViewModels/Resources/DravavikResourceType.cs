namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// Names of the related-resource kinds an event lists (DravavikEventVm matches an event's
    /// RelatedResources text against them).
    /// </summary>
    public enum DravavikResourceType
    {
        NVRs
    }
}

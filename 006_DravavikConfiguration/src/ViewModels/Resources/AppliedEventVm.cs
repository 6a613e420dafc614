namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// A chosen event condition as listed on a page: its text and the resource item it applies to.
    /// </summary>
    public class AppliedEventVm
    {
        public string DisplayText { get; set; }
        public ResourceItem ParentVm { get; set; }
    }
}

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// A view (a saved layout) as a resource: its layout and the resources placed in it.
/// </summary>
public class ViewResourceVm : MonitoringResourceContainerVm
{
    /// <summary>
    /// The layout template of the view.
    /// </summary>
    public string LayoutId => ResourceModel?.LayoutId.ToString();
}

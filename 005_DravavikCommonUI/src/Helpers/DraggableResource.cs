using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// What a drag carries onto a layout cell: the resource's view model, or the model to build it
/// from, and the drop's extra data (a target screen, a tab tag, a dragged item).
/// </summary>
public class DraggableResource
{
    public IMonitoringResource MonitoringResource { get; set; }

    public ResourceModel ResourceModel { get; set; }

    public object MetaInfo { get; set; }

    /// <summary>
    /// Builds the view model of a resource dropped as a model only; once built it is kept.
    /// </summary>
    public void ConstructDroppedResource()
    {
        if (MonitoringResource == null && ResourceModel != null)
        {
            MonitoringResource = ResourceModel.GetResourceVm();
        }
    }
}

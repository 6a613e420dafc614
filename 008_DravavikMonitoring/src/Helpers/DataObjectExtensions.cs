using System.Windows;
using Prism.Ioc;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.Helpers;

/// <summary>
/// Reads a drag that comes from outside the application as text.
/// </summary>
public static class DataObjectExtensions
{
    /// <summary>
    /// The text names a resource by its id; the resource, when known, is what the drop carries.
    /// Any other text gives a DraggableResource without a resource.
    /// </summary>
    public static DraggableResource ConvertToDraggableResource(this IDataObject data)
    {
        var text = data.GetData(DataFormats.Text) as string;
        var resourceModel = Guid.TryParse(text?.Trim(), out var id)
            ? ContainerLocator.Container?.Resolve<IResourceService>()?.ResourceStreamModels.FirstOrDefault(v => v.Id == id)
            : null;
        return new DraggableResource { ResourceModel = resourceModel };
    }
}

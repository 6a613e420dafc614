/*
 * Monitoring view model holding a resource key and an observable collection of grid view models,
 * initially empty.
 */
using System.Collections.ObjectModel;

namespace Dravavik.Monitoring.ViewModels;
public class LayoutCategoryVm : ModuleVmBase
{
    private string _resourceKey;
    public string ResourceKey
    {
        get => _resourceKey;
        set => SetProperty(ref _resourceKey, value);
    }

    /// <summary>
    /// Only this class can replace the collection, so outside code adds and removes items instead.
    /// </summary>
    public ObservableCollection<GridVm> GridVmCollection { get; private set; } = [];
}

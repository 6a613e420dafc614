using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// One map in the maps list. Its id and name are the loaded resource model's; a map not yet
/// created on the server has an empty id.
/// </summary>
public class MapItemVm : ChangeNotifier, INavigationalItem
{
    private ResourceModel _resourceModel;
    private bool _isSelected;

    public ResourceModel ResourceModel => _resourceModel;

    public Guid Id { get; set; }

    public string Name => _resourceModel?.Name ?? string.Empty;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public ICommand SelectItemCommand { get; set; }
    public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
    public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }

    public void Load(ResourceModel resourceModel)
    {
        _resourceModel = resourceModel;
        Id = resourceModel.Id;
        RaisePropertyChanged(nameof(Name));
    }
}

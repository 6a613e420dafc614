/*
 * Wraps a resource model as a selectable navigation item: Load stores the model and copies its Id,
 * after which Name reads and SetName writes the model's name directly. The removal and selection
 * commands have public setters and are not set in this class.
 */
using System;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Resources.WebPages;

internal class WebPageItemVm : ChangeNotifier, INavigationalItem

{
    #region Private Fields
    private ResourceModel _resourceModel;
    private bool _isSelected;
    #endregion

    #region Model Properties
    /// <summary>
    /// Json.NET skips the wrapped model when serializing this item.
    /// </summary>
    [JsonIgnore]
    public ResourceModel ResourceModel => _resourceModel;
    #endregion

    #region VM Properties
    public Guid Id { get; set; }

    public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }
    public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
            RaisePropertyChanged("IsSelected");
        }
    }

    public System.Windows.Input.ICommand MultiSelectCommand { get; set; }
    public System.Windows.Input.ICommand SelectItemCommand { get; set; }
    #endregion

    #region Loading

    /// <summary>
    /// Must run before SetName, which dereferences the stored model; Name returns null until then.
    /// </summary>
    public void Load(ResourceModel resourceModel)
    {
        _resourceModel = resourceModel;

        Id = resourceModel.Id;
    }

    public string Name => _resourceModel?.Name;

    internal void SetName(string name)
    {
        _resourceModel.Name = name;
    }
    #endregion

}

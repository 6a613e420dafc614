using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Map;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// The new-map dialog: name, map type and, for an image map, the image file uploaded once the map
/// is created.
/// </summary>
public class MapDialogVm : ChangeNotifier
{
    private string _name;
    private MapTypeEnum _mapType;
    private string _imagePath;
    private ICommand _browseImageCommand;

    public ICommand DialogCancelCommand { get; set; }
    public ICommand DialogSaveCommand { get; set; }
    public ICommand MapTypeChangeCommand { get; set; }

    public IEnumerable<MapTypeEnum> MapTypes => Enum.GetValues<MapTypeEnum>();

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// A changed type gets the next free default name of that type.
    /// </summary>
    public MapTypeEnum MapType
    {
        get => _mapType;
        set => SetProperty(ref _mapType, value, () => MapTypeChangeCommand?.Execute(value));
    }

    public string ImagePath
    {
        get => _imagePath;
        set => SetProperty(ref _imagePath, value);
    }

    public ICommand BrowseImageCommand => _browseImageCommand ??= new DelegateCommand(() => ImagePath = ReplaceMapDialogVm.PickImageFile() ?? ImagePath);

    public void LoadData(MapItemVm itemVm)
    {
        _mapType = itemVm.ResourceModel.MapType;
        RaisePropertyChanged(nameof(MapType));
        Name = itemVm.Name;
        ImagePath = null;
    }

    public void UpdateName(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Null while the name is blank, or an image map has no existing image file.
    /// </summary>
    public MapCommonModel GetMapModel()
    {
        if (string.IsNullOrWhiteSpace(Name) || (MapType == MapTypeEnum.Image && !File.Exists(ImagePath)))
        {
            return null;
        }

        return new MapModel
        {
            Name = Name.Trim(),
            MapType = MapType,
            ResourceType = ResourceType.Map,
            Enabled = true,
            Visible = true,
            Latitude = 1,
            Longitude = 1,
            MapIconSize = 24,
            MapImage = new MapImage(),
            MapItems = [],
            Permissions = [ResourcePermission.OPERATE],
            Zoom = MapType == MapTypeEnum.Image ? 1 : 0
        };
    }
}

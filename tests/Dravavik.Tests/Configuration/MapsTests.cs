/*
 * Covers the map dialog's validation and the map page's exchange with its editor. GetMapModel
 * returns null for invalid input; otherwise it returns a model whose zoom depends on the map type.
 * ConfigMapResourceVm sends calls to the editor through ScriptChannel as a name plus arguments. It
 * turns the editor's JSON replies into calls of its save and remove commands.
 */
using Dravavik.Common.Models;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.Maps;
using Prism.Commands;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class MapsTests
{
    [Fact]
    public void ANewImageMapNeedsAnExistingImageFileAndAGeoMapDoesNot()
    {
        var dialog = new MapDialogVm();
        dialog.LoadData(NewItem(MapTypeEnum.Image, "Map1"));

        dialog.ImagePath = "/no/such/map.png";
        // An image map whose file does not exist gives no model.
        Assert.Null(dialog.GetMapModel());

        // GetTempFileName creates a real empty file, which passes the existence check; an image
        // map gets zoom 1.
        dialog.ImagePath = Path.GetTempFileName();
        var imageMap = dialog.GetMapModel();
        Assert.Equal(1, imageMap.Zoom);

        dialog.MapType = MapTypeEnum.MapService;
        // A map service map needs no image, and its zoom is 0.
        dialog.ImagePath = null;
        var geoMap = dialog.GetMapModel();
        Assert.Equal(MapTypeEnum.MapService, geoMap.MapType);
        Assert.Equal(0, geoMap.Zoom);

        dialog.UpdateName(" ");
        Assert.Null(dialog.GetMapModel());
    }

    [Fact]
    public void TheMapPageGetsTheEditorsRequestsAndItsAnswersReachTheEditor()
    {
        var map = new ConfigMapResourceVm();
        var scripts = new List<Tuple<string, object[]>>();
        map.ScriptChannel.Subscribe(scripts.Add);
        MapUpdateModel saved = null;
        map.SaveCommand = new DelegateCommand<MapUpdateModel>(v => saved = v);
        var placed = new List<MapItemsVm> { new() { Data = new() { ResourceId = "cam-1" } } };
        map.RemoveMapResourceCommand = new DelegateCommand<MapItemsVm>(v => placed.Remove(v));

        map.RequestSaveObject();
        map.ChangeHighlightShape(new KeyValuePair<string, string>("Circle", "Circle"));
        map.SaveObject("{\"Id\":\"0b5b5f43-6f3e-4a55-9d1b-9a4f1bbf2e10\",\"Name\":\"Floor 1\",\"MapItems\":[]}");
        map.RemoveMapResource("{\"Data\":{\"ResourceId\":\"cam-1\"}}");

        // Only the two requests go out on the channel; handling the editor's replies sends nothing
        // back.
        Assert.Equal(["requestSaveObject", "changeHighlightShape"], scripts.Select(v => v.Item1));
        Assert.Equal("Circle", scripts[1].Item2.Single());
        Assert.Equal("Floor 1", saved.Name);
        // The placed item with ResourceId cam-1 was passed to the remove command and taken out of
        // the list.
        Assert.Empty(placed);
    }

    private static MapItemVm NewItem(MapTypeEnum mapType, string name)
    {
        var item = new MapItemVm();
        item.Load(new ResourceModel { MapType = mapType, Name = name });
        return item;
    }
}

using System.Reactive.Linq;
using Newtonsoft.Json;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Services.Resources;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;
using Dravavik.Configuration.ViewModels.Resources.Views;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Tests.Common;
using Dravavik.Tests.CommonUI;
using Xunit;

namespace Dravavik.Tests.Configuration;

/// <summary>
/// The views page's editor: the grid of a chosen layout, the audio strip, the server's view routes
/// and the resource service's view stream. ViewsConfigVm and ViewContainerVm build WPF types
/// (Thickness) and the tree's rebuild reads Application and ListCollectionView, so they are not run
/// here: the drags are the tree's (a resource's model) and the payload is put together as
/// ViewContainerVm.GetModel does it.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class ViewsTests
{
    [Fact]
    public async Task CamerasOnCellsAndAMicOnTheStripAreSavedAndShownAgainWhenTheViewIsOpened()
    {
        var (yard, alley, hall, desk) = (Resource("Yard", ResourceType.Camera), Resource("Alley", ResourceType.Camera), Resource("Hall mic", ResourceType.Microphone), Resource("Desk mic", ResourceType.Microphone));
        var layout = new ResourceModel
        {
            Id = Guid.Parse(LayoutTemplateKeys.Basic_Layout_4), ResourceType = ResourceType.Layout,
            LayoutItems = Enumerable.Range(1, 4).Select(i => new LayoutItem { Id = $"cell{i}", Order = i }).ToArray()
        };
        var viewId = Guid.NewGuid();
        using var server = new TestServer((request, _) => request.Url!.AbsolutePath == "/AppServer/api/v1/views" ? (200, $"{{\"Id\":\"{viewId}\"}}") : (404, ""));
        var client = TestServer.Join(server.Address).Client;
        var resourceService = new ResourceService(client, null, Fake<IUserSettingsService>.Create().Service, new LoggerFactory(), null);
        TilePlaybackTests.Register(resourceService, []);
        resourceService.RefreshResourceModelList([yard, alley, hall, desk, layout], new ResourceGroupModel());
        DraggableResource Drag(ResourceModel model) => new() { ResourceModel = new ResourceTreeItem(model).ResourceModel };
        void Drop(ResourceContainerVm cell, ResourceModel model)
        {
            var drag = Drag(model);
            Assert.True(cell.ChangeResourceCommand.CanExecute(drag));
            cell.ChangeResourceCommand.Execute(drag);
        }

        // A new view laid out 2x2 (the layout's template reads its four cells).
        var grid = new GridVm(resourceService, null) { TemplateKey = LayoutTemplateKeys.Basic_Layout_4 };
        Enumerable.Range(0, 4).ToList().ForEach(i => _ = grid[i]);
        var strip = new AudioGridVm(resourceService, null);
        Drop(grid[0], yard);
        Drop(grid[1], alley);
        Drop(grid[3], desk);
        var mic = Drag(hall);
        Assert.True(strip.AddAudioCommand.CanExecute(mic));
        strip.AddAudioCommand.Execute(mic);
        Assert.False(strip.AddAudioCommand.CanExecute(Drag(yard)));

        Assert.Equal(new[] { "Yard", "Alley" }, grid.ResourceContainerVmCollection.Take(2).Select(c => ((ConfigVideoResourceVm)c.ResourceVm).Name));
        Assert.True(((IConfigResource)grid[1].ResourceVm).ShowCustomHeader);
        Assert.Equal(hall.Id, Assert.IsType<ConfigAudioResourceVm>(Assert.Single(strip.ResourceContainerVmCollection).ResourceVm).ResourceModel.Id);

        // Save: the cells (the mic on cell 4 too) go by their layout item, the strip's mic keeps its order.
        var cells = grid.GetModel().Select(v => new ViewItem { ResourceId = v.ResourceId, LayoutItemId = layout.LayoutItems[v.Order!.Value - 1].Id });
        await new ViewConfigService(client, null).CreateView(new ViewItemPayload { Name = "Gate", LayoutId = layout.Id, ViewItems = cells.Concat(strip.GetModel()).ToArray() });
        var sent = JsonConvert.DeserializeObject<ViewItemPayload>(server.Requests.Single().Body);
        Assert.Equal(new[] { (yard.Id, "cell1"), (alley.Id, "cell2"), (desk.Id, "cell4"), (hall.Id, null) }, sent.ViewItems.Select(v => (v.ResourceId, v.LayoutItemId)));

        // The server's notification brings the view back through the stream the page's list follows.
        var created = new ResourceModel { Id = viewId, Name = sent.Name, ResourceType = ResourceType.View, LayoutId = sent.LayoutId, ViewItems = sent.ViewItems };
        resourceService.RefreshResourceModelList([yard, alley, hall, desk, layout, created], new ResourceGroupModel());
        var view = (ConfigViewResourceVm)ResourceFactory.GetResourceVm((await resourceService.ViewStream.Stream.FirstAsync()).Single());
        var reopened = new GridVm(resourceService, null) { TemplateKey = view.ResourceModel.LayoutId.ToString() };
        reopened.ProcessResource(view);
        strip.ProcessResource(view);
        Enumerable.Range(0, 4).ToList().ForEach(i => _ = reopened[i]);

        Assert.Equal(new[] { yard.Id, alley.Id, Guid.Empty, Guid.Empty }, reopened.ResourceContainerVmCollection.Select(c => (c.ResourceVm as ResourceVm)?.ResourceModel.Id ?? Guid.Empty));
        Assert.Equal(hall.Id, Assert.IsType<ConfigAudioResourceVm>(Assert.Single(strip.ResourceContainerVmCollection).ResourceVm).ResourceModel.Id);
        Assert.False(reopened.IsDirty);
        Drop(reopened[2], yard);
        Assert.True(reopened.IsDirty);
        Assert.Equal(3, reopened.GetModel().Length);
    }

    private static ResourceModel Resource(string name, ResourceType type) => new() { Id = Guid.NewGuid(), Name = name, ResourceType = type, Visible = true };
}

/*
 * Checks that a tile's configure command navigates with the config type that matches its resource
 * type. It also checks that the resource ID is passed along. A fake navigation service records the
 * parameters of each call.
 */
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.CommonUI;

[Collection(nameof(ContainerLocator))]
public class ResourceNavigationTests
{
    [Fact]
    public void ATilesConfigureOpensThePageOfItsResourceType()
    {
        var sent = new List<INavigationParameters>();
        // The parameters are the second argument of Navigate; the fake returns null.
        var navigation = Fake<INavigationService>.With(new() { ["Navigate"] = a => { sent.Add((INavigationParameters)a[1]); return null; } });
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance(navigation);
        ContainerLocator.SetContainerExtension(container);
        var map = new ResourceModel { Id = Guid.NewGuid(), ResourceType = ResourceType.Map };
        var layout = new ResourceModel { Id = Guid.NewGuid(), ResourceType = ResourceType.Layout };

        map.GetResourceVm(null, false).NavigateToConfigurationCommand.Execute(null);
        layout.GetResourceVm(null, false).NavigateToConfigurationCommand.Execute(null);

        // A Map opens the Map page, while a Layout opens ResourceDetails.
        Assert.Equal([ConfigTypeEnum.Map, ConfigTypeEnum.ResourceDetails], sent.Select(v => v.GetValue<ConfigTypeEnum>("configType")));
        // The resource ID travels in the "id" parameter.
        Assert.Equal(map.Id, sent[0].GetValue<Guid>("id"));
    }
}

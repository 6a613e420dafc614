/*
 * Checks the URLs built for a map tile's file and a partner image. Both use the server URL from
 * the settings and the login token as a query parameter. Only URLs are built, so nothing has to
 * listen at the address.
 */
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Tests.Common;
using Xunit;

namespace Dravavik.Tests.CommonUI;

/// <summary>
/// A map tile loads its map file from the server with the login token; partner files (door and
/// face images) are addressed the same way.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class MapTileTests
{
    [Fact]
    public void AMapTileAndAPartnerImageAreAddressedOnTheServerWithTheToken()
    {
        // The slash in "t/1" shows the token being URL-encoded, as t%2f1 in the expected URLs.
        var (client, config) = TestServer.Join("127.0.0.1:8080", new TokenProvider { Token = "t/1" });
        var genericService = new GenericService(client, Fake<IAuthService>.Create().Service);
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance<IGenericService>(genericService);
        container.Instance.RegisterInstance<IResourceVmFactory>(new ResourceVmFactory());
        ContainerLocator.SetContainerExtension(container);
        var map = new ResourceModel { Id = Guid.NewGuid(), ResourceType = ResourceType.Map };

        // A Map resource yields a MapResourceVm.
        var tile = Assert.IsType<MapResourceVm>(map.GetResourceVm());

        Assert.Equal($"{config.ServerUrl}/AppServer/api/v1/map-files/{map.Id}?VII-Authorization=Bearer t%2f1", tile.Url);
        // For a partner file the token comes before the filename parameter.
        Assert.Equal($"{config.ServerUrl}/AppServer/api/v1/partner-files?VII-Authorization=Bearer t%2f1&filename=door.png",
            genericService.GetImageUrl("door.png"));
    }
}

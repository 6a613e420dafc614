/*
 * Runs the door tile's pulse and override commands against a local TestServer that records each
 * request and answers 200 with an empty body. A Unity container set on ContainerLocator gives the
 * tile a real VaxService over that server's client, plus faked services. The posts arrive
 * asynchronously, so the test polls for them before it checks their paths and JSON bodies.
 */
using System.Diagnostics;
using System.Reflection;
using Dravavik.Bootstrapper.Services;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Tests.Common;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace Dravavik.Tests.CommonUI;

/// <summary>
/// The door tile's commands (the buttons of VAXDoorControl) post to the application server for the
/// tile's door.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class VaxDoorTileTests
{
    [Fact]
    public async Task PulseAndOverridePostForTheTilesDoor()
    {
        using var server = new TestServer((_, _) => (200, ""));
        var client = TestServer.Join(server.Address).Client;
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance<IVaxService>(new VaxService(client, Fake<IGenericService>.Create().Service));
        container.Instance.RegisterInstance(Fake<INotificationService>.Create().Service);
        container.Instance.RegisterInstance(Fake<IAlarmService>.Create().Service);
        container.Instance.RegisterInstance(Fakes.Locale());
        ContainerLocator.SetContainerExtension(container);
        var deviceId = Guid.NewGuid();
        var door = new VAXDoorResourceVm { ResourceModel = new ResourceModel { DeviceId = deviceId, VAXDoor = new VAXDoor { Id = 7 } } };

        // An override needs [time zone mode, override type, minutes]; with fewer nothing is sent.
        door.OverideDoorCommand.Execute(new[] { "1" });
        door.PulseDoorCommand.Execute(null);
        door.OverideDoorCommand.Execute(new[] { "1", "0", "30" });

        // Waits up to ten seconds, in 20 ms steps, for both posts; if one is missing, the Count
        // assert fails instead of the test hanging.
        var watch = Stopwatch.StartNew();
        while (server.Requests.Count < 2 && watch.Elapsed < TimeSpan.FromSeconds(10))
        {
            await Task.Delay(20);
        }
        // ToDictionary throws if two requests share a path, so this also checks that each route
        // was posted once.
        var requests = server.Requests.ToDictionary(r => r.Path, r => r.Body);
        Assert.Equal(2, requests.Count);
        // The door id 7 goes out as a string inside DoorIds, and the tile's device id goes in the
        // route.
        Assert.Contains("\"DoorIds\":[\"7\"]", requests[$"/AppServer/api/v1/access-controller/{deviceId}/doors/pulse"]);
        var overrideBody = requests[$"/AppServer/api/v1/access-controller/{deviceId}/doors/override"];
        Assert.Contains("\"TimeZoneMode\":1", overrideBody);
        Assert.Contains("\"Minutes\":\"30\"", overrideBody);
    }
}

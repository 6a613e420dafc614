/*
 * Drives TourConfigService.DeleteViewFromTour against faked web and resource services. Tours come
 * from the faked ResourceStreamModels getter. Every IWebApiClient method answers true and records
 * its name, its first string argument (the URL) and any TourUpdateModel body. The assertions then
 * check which tours were deleted and which were sent back with the removed view taken out.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Services.Resources;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class TourConfigServiceTests
{
    private static ResourceModel Tour(params Guid[] viewIds) => new()
    {
        Id = Guid.NewGuid(),
        Name = "tour",
        ResourceType = ResourceType.Tour,
        TourItems = viewIds.Select((v, i) => new TourItem { ViewId = v, Order = i, DwellTime = 10 }).ToArray()
    };

    [Fact]
    public void RemovingAViewDeletesToursLeftEmptyAndUpdatesTheOthers()
    {
        var removed = Guid.NewGuid();
        var kept = Guid.NewGuid();
        // A tour that holds only the removed view, even twice, is left empty and must be deleted;
        // the mixed tour keeps one item; the untouched tour needs no call.
        var onlyRemoved = Tour(removed, removed);
        var mixed = Tour(removed, kept);
        var untouched = Tour(kept);

        // Each server call is recorded and answered with success.
        var calls = new List<(string Method, string Url, object Body)>();
        var (web, webFake) = Fake<IWebApiClient>.Create();
        // Hooking every method name, not just the two expected ones, means any extra call shows up
        // in the count.
        foreach (var method in typeof(IWebApiClient).GetMethods().Select(m => m.Name).Distinct())
            webFake.On(method, args => { calls.Add((method, args.OfType<string>().First(), args.FirstOrDefault(a => a is TourUpdateModel))); return true; });
        var resources = Fake<IResourceService>.With(new() { ["get_" + nameof(IResourceService.ResourceStreamModels)] = _ => new[] { onlyRemoved, mixed, untouched } });
        var service = new TourConfigService(web, resources);

        service.DeleteViewFromTour(removed);

        Assert.Equal(2, calls.Count);
        Assert.Contains(calls, c => c.Method == "DeleteAsync" && c.Url == $"/AppServer/api/v1/tours/{onlyRemoved.Id}");
        var update = Assert.Single(calls, c => c.Method == "PutAsync");
        Assert.Equal($"/AppServer/api/v1/tours/{mixed.Id}", update.Url);
        var body = (TourUpdateModel)update.Body;
        Assert.Equal(kept, Assert.Single(body.TourItems).ViewId);
    }

    [Fact]
    public void ATourWithoutItemsDoesNotStopTheOthersFromLosingTheView()
    {
        var removed = Guid.NewGuid();
        var empty = Tour();
        // Setting TourItems to null, not empty, checks that such a tour is passed over without a
        // call and without stopping the loop.
        empty.TourItems = null;
        var mixed = Tour(removed, Guid.NewGuid());

        var urls = new List<string>();
        var (web, webFake) = Fake<IWebApiClient>.Create();
        foreach (var method in typeof(IWebApiClient).GetMethods().Select(m => m.Name).Distinct())
            webFake.On(method, args => { urls.Add(args.OfType<string>().First()); return true; });
        var resources = Fake<IResourceService>.With(new() { ["get_" + nameof(IResourceService.ResourceStreamModels)] = _ => new[] { empty, mixed } });

        new TourConfigService(web, resources).DeleteViewFromTour(removed);

        Assert.Equal([$"/AppServer/api/v1/tours/{mixed.Id}"], urls);
    }
}

using System.Reflection;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Services.Resources;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class TourConfigServiceTests
{
    /// <summary>Records each server call and answers it with success.</summary>
    public class RecordingWebApiClient : DispatchProxy
    {
        public List<(string Method, string Url, object Body)> Calls { get; } = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args.OfType<string>().First(), args.FirstOrDefault(a => a is TourUpdateModel)));
            return Task.FromResult(true);
        }
    }

    public class FixedResourceService : DispatchProxy
    {
        public IReadOnlyList<ResourceModel> Models { get; set; }

        protected override object Invoke(MethodInfo method, object[] args) =>
            method.Name == "get_" + nameof(IResourceService.ResourceStreamModels) ? Models : null;
    }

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
        var onlyRemoved = Tour(removed, removed);
        var mixed = Tour(removed, kept);
        var untouched = Tour(kept);

        var web = DispatchProxy.Create<IWebApiClient, RecordingWebApiClient>();
        var resources = DispatchProxy.Create<IResourceService, FixedResourceService>();
        ((FixedResourceService)(object)resources).Models = new[] { onlyRemoved, mixed, untouched };
        var service = new TourConfigService(web, resources);

        service.DeleteViewFromTour(removed);

        var calls = ((RecordingWebApiClient)(object)web).Calls;
        Assert.Equal(2, calls.Count);
        Assert.Contains(calls, c => c.Method == "DeleteAsync" && c.Url == $"/AppServer/api/v1/tours/{onlyRemoved.Id}");
        var update = Assert.Single(calls, c => c.Method == "PutAsync");
        Assert.Equal($"/AppServer/api/v1/tours/{mixed.Id}", update.Url);
        var body = (TourUpdateModel)update.Body;
        Assert.Equal(kept, Assert.Single(body.TourItems).ViewId);
    }
}

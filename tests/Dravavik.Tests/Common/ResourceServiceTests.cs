using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Services;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Common;

/// <summary>The resource service's loads from the server.</summary>
public class ResourceServiceTests
{
    [Fact]
    public async Task AFailedVideoStreamLoadStillReleasesItsCaller()
    {
        var webApiClient = Fake<IWebApiClient>.With(new()
        {
            [nameof(IWebApiClient.GetAsync)] = _ => Task.FromException<List<VideoStream>>(new HttpRequestException("server down"))
        });
        var service = new ResourceService(webApiClient, Fake<IAuthService>.Create().Service,
            Fake<IUserSettingsService>.Create().Service, new LoggerFactory(), Fake<IAuthZService>.Create().Service);

        // Loads are sampled every 4 s, so the request runs at the end of the first window.
        await service.LoadVideoStreams().WaitAsync(TimeSpan.FromSeconds(10));
    }
}

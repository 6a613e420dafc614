/*
 * Reads NVR statistics from the app server through the injected web API client.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.NVR;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.Services;

public class CameraStatisticsService : ICameraStatisticsService
{
    private readonly IWebApiClient _webApiClient;

    public CameraStatisticsService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    /// <summary>
    /// Any exception from the request is caught and an empty list is returned, so a failed call
    /// looks the same as having no statistics.
    /// </summary>
    public async Task<List<NvrStatistics>> GetUserStatistics(string ID)
    {
        try
        {
            string url = $"/AppServer/api/v1/nvrs/statistics";
            return await _webApiClient.GetAsync<List<NvrStatistics>>(url)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return new List<NvrStatistics>();
        }
    }
}

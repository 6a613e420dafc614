/*
 * Gets the internet gateway health list with one GET through the injected web API client and hands
 * back the client's task as is, so errors surface where it is awaited.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;

namespace Dravavik.Dashboard.Services;

public class InternetGatewayHealthService : IInternetGatewayHealthService
{
    private readonly IWebApiClient _webApiClient;

    public InternetGatewayHealthService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    public Task<List<InternetGatewayModel>> GetInternetGatewayHealth() =>
        _webApiClient.GetAsync<List<InternetGatewayModel>>(DashboardUrl.InternetGatewayUrl);
}

/*
 * Sends partial updates of a resource to the server by patching its payload to the resource's
 * route and returning the client's success flag.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class DigitalInputService : IDigitalInputService
    {
        private readonly IWebApiClient _webApiClient;

        public DigitalInputService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public async Task<bool> PatchResource(Guid id, ResourcePayloadModel resource)
        {
            // Same route that RelayOutputService.PatchResourceModel uses.
            var url = $"/AppServer/api/v1/resources/{id}";
            return await _webApiClient.PatchAsync(url, resource);
        }
    }
}

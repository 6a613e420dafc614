/*
 * Reads and changes relay outputs on the server: their options, settings and state, plus generic
 * resource fields through the shared resources route. Each method forwards one call to the web
 * client and returns its result.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class RelayOutputService : IRelayOutputService
    {
        private readonly IWebApiClient _webApiClient;

        public RelayOutputService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public async Task<RelayOutputOptionsModel> GetRelayOutputOptions(Guid id)
        {
            var url = $"/AppServer/api/v1/relay-outputs/{id}/options";
            return await _webApiClient.GetAsync<RelayOutputOptionsModel>(url);
        }

        public async Task<RelayOutputSettingModel> GetRelayOutputSettings(Guid id)
        {
            var url = $"/AppServer/api/v1/relay-outputs/{id}/settings";
            return await _webApiClient.GetAsync<RelayOutputSettingModel>(url);
        }

        public async Task<bool> PatchResourceModel(Guid id, ResourcePayloadModel resourceModel)
        {
            var url = $"/AppServer/api/v1/resources/{id}";
            // The same resources route that DigitalInputService.PatchResource patches, so general
            // resource fields go here while relay-specific data goes to the relay-outputs routes.
            return await _webApiClient.PatchAsync(url, resourceModel);
        }

        public async Task<bool> PatchRelayOutputState(Guid id, RelayOutputStateModel stateModel)
        {
            var url = $"/AppServer/api/v1/relay-outputs/{id}/state";
            // State has its own sub-route, separate from options and settings.
            return await _webApiClient.PatchAsync(url, stateModel);
        }

        public async Task<bool> PutRelayOutputSettings(Guid id, RelayOutputSettingPayload relayOutputSettingPayload)
        {
            var url = $"/AppServer/api/v1/relay-outputs/{id}/settings";
            // Settings are read and written on the same route, with GET above and PUT here, but
            // with different types: a setting model is read and a setting payload is sent.
            return await _webApiClient.PutAsync(url, relayOutputSettingPayload);

        }
    }
}

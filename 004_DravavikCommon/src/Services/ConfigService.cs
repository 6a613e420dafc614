/*
 * Thin wrapper over IWebApiClient for three configuration endpoints. It reads a video resource's
 * recording settings, posts a copy-settings request and puts shortcut-number changes, returning
 * whatever the client returns.
 */
using System.Net.Http;
using System.Net.Http.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Common.Services
{
    public class ConfigService(IWebApiClient webApiClient) : IConfigService
    {

        private IWebApiClient _webApiClient = webApiClient;
        public void ClearResources()
        {

        }

        public async Task<RecordingSetting> GetRecordingSetting(string resourceId)
        {
            string url = $"/AppServer/api/v1/videos/{resourceId}/recording-settings";
            // ConfigureAwait(false) lets the continuation run on a pool thread instead of the
            // caller's context.
            return await _webApiClient.GetAsync<RecordingSetting>(url, CancellationToken.None).ConfigureAwait(false);
        }     

        public async Task<bool> UpdateVideosCopySettings(ApplyToRequestModel requestModel)
        {
            var url = "/AppServer/api/v1/videos/copy-settings";
            // The bool comes straight from the client's PostAsync.
            return await _webApiClient.PostAsync(url, requestModel, CancellationToken.None).ConfigureAwait(false);
        }       

        public async Task<bool> UpdateNumericId(List<NumericIdModel> requestModel)
        {
            var url = "/AppServer/api/v1/resources/shortcut-numbers";
            // The whole list is sent as one PUT body.
            return await _webApiClient.PutAsync(url, requestModel, CancellationToken.None).ConfigureAwait(false);
        }
    }
}

/*
 * Client for internet gateway records on the web API. Listing and adding use the collection path,
 * and save and delete address one gateway by Guid. Remote settings sit under a separate
 * "/settings" sub-path of that gateway and are read and written as GatewaySetting. Every call goes
 * straight to the shared IWebApiClient.
 */
using System.Windows.Controls;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.SystemSettings
{
    public class InternetGatewayService : IInternetGatewayService
    {
        private readonly IWebApiClient _webApiClient;

        public InternetGatewayService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

       public async Task<List<InternetGatewayModel>> GetInternetGateways()
        {
            string apiPath = $"{PathConstants.InternetGateway}";
            return await _webApiClient.GetAsync<List<InternetGatewayModel>>(apiPath);
        }

        public async Task<GatewaySetting> RetrieveGatewaySettings(Guid id)
        {
            string apiPath = $"{PathConstants.InternetGateway}/{id}/settings";
            return await _webApiClient.GetAsync<GatewaySetting>(apiPath);
        }

        /// <summary>
        /// Writes to the same "{id}/settings" path that RetrieveGatewaySettings reads, so a
        /// read-modify-write round trip addresses one resource.
        /// </summary>
        public async Task<bool> UpdateInternetGatewayRemoteSetting(Guid id, GatewaySetting model)
        {
            string apiPath = $"{PathConstants.InternetGateway}/{id}/settings";
            return await _webApiClient.PutAsync<GatewaySetting>(apiPath, model);
        }
        /// <summary>
        /// Uses the two-type PutAsync overload, which reads the response as bool, whereas the
        /// settings update uses the one-type overload.
        /// </summary>
        public async Task<bool> SaveGatewayData(Guid id, GatewaySaveModel model)
        {
            string apiPath = $"{PathConstants.InternetGateway}/{id}";
            return await _webApiClient.PutAsync<bool, GatewaySaveModel>(apiPath, model);
        }

        public async Task<AddResponseModel> AddInternetGateway(AddGatewaysModel model)
        {
            string apiPath = $"{PathConstants.InternetGateway}";
            return await _webApiClient.PostAsync<AddResponseModel, AddGatewaysModel>(apiPath, model);
        }

        public async Task<bool> DeleteGateway(Guid id)
        {
            // Targets the gateway path itself rather than its "/settings" sub-path.
            string apiPath = $"{PathConstants.InternetGateway}/{id}";
            return await _webApiClient.DeleteAsync(apiPath);
        }
    }
}

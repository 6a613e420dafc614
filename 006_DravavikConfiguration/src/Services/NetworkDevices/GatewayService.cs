/*
 * Sends gateway management requests to the app server through the web API client: create a
 * gateway, update it or only its credentials, add a device under it, and delete it. Gateways live
 * under the nvrs route, so update, credential change and delete all target the same /nvrs/{id}
 * resource and differ only in HTTP verb (PUT, PATCH, DELETE). The class keeps no cache, so every
 * call goes straight to the server.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.NetworkDevices
{
    public class GatewayService : IGatewayService
    {
        #region Private Fields
        private readonly IWebApiClient _webApiClient;
        #endregion
        #region Constructor
        public GatewayService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Create Gateway
        /// </summary>
        /// <param name="gatewayModel">gateway to create</param>
        public async System.Threading.Tasks.Task<CreateServerRespModel?> CreateGateway(CreateGatewayModel gatewayModel)
        {
            var apiRoute = "/AppServer/api/v1/nvrs/viconnet-gateway";
            // Returns the server's creation response, typed as nullable, and passes no
            // cancellation token, so the caller cannot cancel the request.
            return await _webApiClient.PostAsync<CreateServerRespModel, CreateGatewayModel>(apiRoute, gatewayModel, System.Threading.CancellationToken.None, true).ConfigureAwait(false);

        }
        /// <summary>
        /// Update Gateway
        /// </summary>
        /// <param name="gatewayModel">gateway to update</param>
        /// <returns>success / Failure</returns>
        public async System.Threading.Tasks.Task<bool> UpdateGateway(GatewayModel gatewayModel)
        {
            // PUT of the whole model; the target id is read from the model itself, so Id must be
            // set before the call.
            var apiRoute = $"/AppServer/api/v1/nvrs/{gatewayModel.Id}";
            return await _webApiClient.PutAsync(apiRoute, gatewayModel).ConfigureAwait(false);
        }
        /// <summary>
        /// Update Gateway Credential
        /// </summary>
        /// <param name="gatewayId">gatewa Id</param>
        /// <param name="credentials">credential</param>
        /// <returns>success / Failure</returns>
        public async System.Threading.Tasks.Task<bool> UpdateGatewayCredential(System.Guid gatewayId, GatewayDeviceCred credentials)
        {
            var apiRoute = $"/AppServer/api/v1/nvrs/{gatewayId}";
            // PATCH sends only the credential object to the same resource, not the full gateway
            // model that UpdateGateway sends.
            return await _webApiClient.PatchAsync(apiRoute, credentials).ConfigureAwait(false);
        }

        /// <summary>
        /// Create Gateway Device
        /// </summary>
        /// <param name="serverId">gateway id</param>
        /// <param name="gatewayDevModel">Device model</param>
        /// <returns>success / Failure</returns>
        public async System.Threading.Tasks.Task<CreateServerRespModel?> CreateGatewayDevcie(System.Guid serverId, GatewayDeviceModel gatewayDevModel)
        {
            // The device is created beneath the gateway given by serverId through the viconnet
            // devices route; like CreateGateway, it passes no cancellation token.
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/devices/viconnet", serverId);
            return await _webApiClient.PostAsync<CreateServerRespModel,GatewayDeviceModel>(apiRoute, gatewayDevModel, System.Threading.CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete Gateway
        /// </summary>
        /// <param name="gatewayId">Gatewa Id</param>
        /// <returns>success / Failure</returns>
        public async System.Threading.Tasks.Task<bool> DeleteGateway(System.Guid gatewayId)
        {
            var apiRoute = $"/AppServer/api/v1/nvrs/{gatewayId}";
            return await _webApiClient.DeleteAsync(apiRoute).ConfigureAwait(false);
        }
        #endregion
    }
}

using System.Collections.Generic;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Partners;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.NetworkDevices
{
    /// <summary>
    /// Client for external partner routes: reads, communication checks, creation, resource updates
    /// and deletion.
    /// </summary>
    public class PartnerService : IPartnerService
    {
        private readonly IWebApiClient _webApiClient;
        public PartnerService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        /// <summary>
        /// Get Partner by id.
        /// </summary>
        /// <param name="partnerId">id of the partner</param>
        /// <returns>Partner</returns>
        public async System.Threading.Tasks.Task<ExternalPartner?> GetPartner(string partnerId)
        {
            // The id is joined to the route as given, with no encoding or checks.
            var apiRoute = "/AppServer/api/v1/partners/" + partnerId;
            return await _webApiClient.GetAsync<ExternalPartner>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Get All Partner Type
        /// </summary>
        /// <returns>All Partner Type</returns>
        public async System.Threading.Tasks.Task<List<PartnerType>> GetPartnerTypes()
        {
            var apiRoute = "/AppServer/api/v1/partners/get-all-partner-type";
            return await _webApiClient.GetAsync<List<PartnerType>>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Check Partner communication errored
        /// </summary>
        /// <param name="partnerModel">Current parnter to check.</param>
        /// <param name="nvrId">NvrId</param>
        /// <returns>return error response</returns>
        public async System.Threading.Tasks.Task<ResponseModel<ResponseStatus, ErrorModel>> CheckPartnerCommunicationError(PartnerModel partnerModel, System.Guid nvrId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/partners/check-partner-device-communication", nvrId);
            // Same route as CheckPartnerCommunication; this form returns the server's error
            // details instead of a bool.
            return await _webApiClient.PostAsyncWithErrorResponse<ResponseStatus, ErrorModel, PartnerModel>(apiRoute, partnerModel).ConfigureAwait(false);
        }

        /// <summary>
        /// Check partner communication
        /// </summary>
        /// <param name="partnerModel">partner to check</param>
        /// <param name="nvrId">NvrId</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> CheckPartnerCommunication(PartnerModel partnerModel, System.Guid nvrId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/partners/check-partner-device-communication", nvrId);
            // Same request as CheckPartnerCommunicationError, reduced to success or failure.
            return await _webApiClient.PostAsync<PartnerModel>(apiRoute, partnerModel).ConfigureAwait(false);
        }

        /// <summary>
        /// Create Partner
        /// </summary>
        /// <param name="partnerModel">partner to create</param>
        /// <param name="nvrId">nvrId</param>
        /// <returns>Response of created partner</returns>
        public async System.Threading.Tasks.Task<CreatePartnerResponse?> CreatePartner(PartnerModel partnerModel, System.Guid nvrId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/partners/custom", nvrId);
            // Same route as CreatePartnerWithErrorResp; this form returns the created partner, or
            // null.
            return await _webApiClient.PostAsync<CreatePartnerResponse,PartnerModel>(apiRoute, partnerModel).ConfigureAwait(false);
        }

        /// <summary>
        /// Create Partner
        /// </summary>
        /// <param name="partnerModel">partner to create</param>
        /// <param name="nvrId">nvrId</param>
        /// <returns>Response of created partner</returns>
        public async System.Threading.Tasks.Task<ResponseModel<ResponseStatus, ErrorModel>> CreatePartnerWithErrorResp(PartnerModel partnerModel, System.Guid nvrId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/partners/custom", nvrId);
            return await _webApiClient.PostAsyncWithErrorResponse<ResponseStatus, ErrorModel, PartnerModel>(apiRoute, partnerModel).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets Access Control Vax Resources
        /// </summary>
        /// <param name="partnerModel">partner to get</param>
        /// <param name="serverId">serverId</param>
        /// <returns>Response vax partner</returns>
        public async System.Threading.Tasks.Task<VAXPartnerResources?> GetAccessControlVaxResources(PartnerModel partnerModel, System.Guid serverId)
        {
            // Only VAX partners have these resources; any other partner type returns null without
            // a request.
            if (partnerModel is VaxPartnerModel vaxPartner)
            {
                // The partner's endpoint goes in as a url query value built from host and port,
                // with https and a trailing slash.
                var apiRoute = string.Format("/AppServer/api/v1/access-controller/vax-resources/{0}?{1}", serverId, $"url=https://{vaxPartner.EndPoint.Host}:{vaxPartner.EndPoint.Port}/");
                // Only the credentials are posted; the endpoint travels in the query.
                return await _webApiClient.PostAsync<VAXPartnerResources, Common.Models.Credentials>(apiRoute, vaxPartner.Credentials).ConfigureAwait(false);
            }
            return null;
        }

        /// <summary>
        /// Get partner resources
        /// </summary>
        /// <param name="partnerId">partnerId to get resource</param>
        /// <returns>response the list of resources</returns>
        public async System.Threading.Tasks.Task<List<string>?> GetPartnerResources(System.Guid partnerId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/partners/{0}/get-partner-resources", partnerId);
            // The route differs from GetRelatedResources by name only; the two return different
            // lists.
            return await _webApiClient.GetAsync<List<string>>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Related resources
        /// </summary>
        /// <param name="partnerId">partnerId to get resource</param>
        /// <returns>response the list of resources</returns>
        public async System.Threading.Tasks.Task<List<string>?> GetRelatedResources(System.Guid partnerId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/partners/{0}/get-related-resources", partnerId);
            return await _webApiClient.GetAsync<List<string>>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Partner Resource
        /// </summary>
        /// <param name="partnerResources">partner resource</param>
        /// <param name="partnerId">partnerId</param>
        /// <returns>success or failure</returns>        
        public async System.Threading.Tasks.Task<bool> UpdatePartnerResources(List<PartnerResource> partnerResources, System.Guid partnerId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/partners/{0}/update-partner-resource", partnerId);
            // The whole resource list is sent with PUT.
            return await _webApiClient.PutAsync<List<PartnerResource>>(apiRoute, partnerResources).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Related Resources
        /// </summary>
        /// <param name="relatedResourcesIds">resource Id</param>
        /// <param name="partnerId">partnerId</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> UpdateRelatedResources(List<string> relatedResourcesIds, System.Guid partnerId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/partners/{0}/update-related-resource", partnerId);
            // Sends the related resource ids as strings, unlike the Guid list in
            // PartnerResourcesService.
            return await _webApiClient.PutAsync<List<string>>(apiRoute, relatedResourcesIds).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Exteral partner to server
        /// </summary>
        /// <param name="externalPartner">externl partner</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> UpdateExternalPartner(Common.Models.Partners.ExternalPartner externalPartner)
        {
            var apiRoute = "/AppServer/api/v1/partners/" + externalPartner.Id;
            return await _webApiClient.PutAsync(apiRoute, externalPartner).ConfigureAwait(false);
        }

        /// <summary>
        /// Update Exteral partner to server
        /// </summary>
        /// <param name="externalPartner">externl partner</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<ResponseModel<ResponseStatus, ErrorModel>> UpdateExternalPartnerWithErrorResp(Common.Models.Partners.ExternalPartner externalPartner)
        {
            var apiRoute = "/AppServer/api/v1/partners/" + externalPartner.Id;
            // The error-response variant of UpdateExternalPartner, for callers that show the
            // server's error.
            return await _webApiClient.PutAsyncWithErrorResponse<ResponseStatus, ErrorModel, Common.Models.Partners.ExternalPartner>(apiRoute, externalPartner).ConfigureAwait(false);
        }

        /// <summary>
        /// Deeltes External Partner from Server
        /// </summary>
        /// <param name="partnerId">external partner id </param>
        /// <returns>success or failed</returns>
        public async System.Threading.Tasks.Task<bool> DeleteExternalPartner(System.Guid partnerId)
        {
            var apiRoute = $"/AppServer/api/v1/partners/{partnerId}";
            return await _webApiClient.DeleteAsync(apiRoute).ConfigureAwait(false);
        }
        /// <summary>
        /// Refresh the user info
        /// </summary>
        /// <param name="serverId">server id</param>
        public async System.Threading.Tasks.Task<bool> RefreshUserInfo(System.Guid serverId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/access-controller/sync-user/{0}", serverId);
            // POST with no body; the id in the route names the access-controller server whose
            // users are synced.
            return await _webApiClient.PostApiAsync(apiRoute).ConfigureAwait(false);
        }
    }
}

/*
 * Creates, updates and deletes web page entries under the app server's urls route through the web
 * API client, holding no other state.
 */
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class WebPagesService : IWebPagesService
    {
        #region Private Fields
        private readonly IWebApiClient _webApiClient;
        #endregion
        #region Constructor
        public WebPagesService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }
        #endregion
        #region Public Methods    
        public async System.Threading.Tasks.Task<CreateResponse> CreateWebPage(WebPageModel webPagesModel)
        {
            var apiRoute = "/AppServer/api/v1/urls";
            // POST to the urls collection; the new entry's details come back in the
            // CreateResponse.
            return await _webApiClient.PostAsync<CreateResponse, WebPageModel>(apiRoute, webPagesModel).ConfigureAwait(false);

        }
        public async System.Threading.Tasks.Task<bool> UpdatedWebPage(WebPageModel webPagesModel)
        {
            // The update targets the id inside the model, so Id must be set before the call.
            var apiRoute = $"/AppServer/api/v1/urls/{webPagesModel.Id}";
            return await _webApiClient.PutAsync(apiRoute, webPagesModel).ConfigureAwait(false);
        }
        public async System.Threading.Tasks.Task<bool> DeleteWebPage(System.Guid webPageId)
        {
            var apiRoute = $"/AppServer/api/v1/urls/{webPageId}";
            // DELETE by id; the boolean result is passed through unchanged.
            return await _webApiClient.DeleteAsync(apiRoute).ConfigureAwait(false);
        }

        #endregion
    }
}

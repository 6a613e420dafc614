/*
 * Creates, updates and deletes views on the app server through the web API client, and after a
 * delete also asks the tour configuration service to remove the view from tours.
 */
using System;
using System.Diagnostics;

using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    [DebuggerDisplay("Name: {GetType().Name}")]
    public class ViewConfigService : IViewConfigService
    {
        #region Private Fields
        private IWebApiClient WebApiClient;
        private readonly ITourConfigService _tourConfigService;
        #endregion
        #region Constructor

        public ViewConfigService(IWebApiClient webApiClient,
                                 ITourConfigService tourConfigService)
        {
            WebApiClient = webApiClient;
            _tourConfigService = tourConfigService;
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Creates new view
        /// </summary>
        /// <param name="resourceModel">Payload Model</param>
        /// <returns>Response</returns>
        public async System.Threading.Tasks.Task<ViewItemCreateResponse> CreateView(ViewItemPayload resourceModel)
        {
            // POSTs to the views collection and returns the server's create response with no
            // further checks.
            return await WebApiClient.PostAsync<ViewItemCreateResponse, ViewItemPayload>("/AppServer/api/v1/views", resourceModel).ConfigureAwait(false);
        }
        /// <summary>
        /// Updates the view
        /// </summary>
        /// <param name="resourceModel">View payload</param>
        /// <returns>response</returns>
        public async System.Threading.Tasks.Task<bool> UpdateView(ViewItemPayload resourceModel)
        {
            // The route id comes from the payload, so the same model carries both the target and
            // the new content.
            var apiRoute = $"/AppServer/api/v1/views/{resourceModel.Id}";
            return await WebApiClient.PutAsync(apiRoute, resourceModel).ConfigureAwait(false);
        }
        /// <summary>
        /// Delets the view
        /// </summary>
        /// <param name="viewId">View Id</param>
        /// <returns>Reponse</returns>
        public async System.Threading.Tasks.Task<bool> DeleteView(Guid viewId)
        {
            var apiRoute = $"/AppServer/api/v1/views/{viewId}";
            var res = await WebApiClient.DeleteAsync(apiRoute).ConfigureAwait(false);
            // Tour cleanup starts on the thread pool and is not awaited, so DeleteView returns the
            // server result without waiting for it. The cleanup runs whether or not the delete
            // reported success, and any exception it throws does not reach the caller.
            _ = System.Threading.Tasks.Task.Run(() =>
               {
                   _tourConfigService.DeleteViewFromTour(viewId);
               });

            return res;
        }
        #endregion
    }
}

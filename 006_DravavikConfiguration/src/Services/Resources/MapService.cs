/*
 * Creates, updates, shows or hides and deletes maps on the server, uploads map files and reads or
 * uploads map icons. Each method builds one route from its arguments and hands the call to the web
 * client, returning what the client returns.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.Maps;

namespace Dravavik.Configuration.Services.Resources
{
    public class MapService : IMapService
    {
        private readonly IWebApiClient _webApiClient;

        public MapService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public async Task<CreateResponse> CreateMap(MapCommonModel mapModel)
        {
            var url = $"/AppServer/api/v1/maps";

            // throwExceptionForFailedResult is false here, so handling of a failed create is left
            // to the client under that setting; the CreateResponse is handed back as received.
            return await _webApiClient.PostAsync<CreateResponse, MapCommonModel>(url, mapModel, throwExceptionForFailedResult:false).ConfigureAwait(false);
        }

        public async Task<bool> UpdateMap(MapCommonModel mapModel)
        {
            var url = $"/AppServer/api/v1/maps/{mapModel.Id}";
            // The route id is read from the model, so the model's Id must already be set.
            return await _webApiClient.PutAsync(url, mapModel).ConfigureAwait(false);
        }

        public async Task<bool> UpdatedMapVisibility(Guid id, bool visibility)
        {
            // The visibility flag is part of the path and no body is sent; a bool formats as True
            // or False, so hiding map X calls /AppServer/api/v1/maps/X/False.
            var url = $"/AppServer/api/v1/maps/{id}/{visibility}";
            return await _webApiClient.PutAsync(url).ConfigureAwait(false);
        }

        public async Task<bool> DeleteMap(Guid mapId)
        {
            var url = $"/AppServer/api/v1/maps/{mapId}";
            return await _webApiClient.DeleteAsync(url).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the map file and returns the upload result, so callers can see
        /// upload errors from this return value.
        /// </summary>
        public async Task<ResponseModel<byte[], ErrorModel>> UploadMapFile(Guid mapId, string fileName)
        {
            var url = $"/AppServer/api/v1/map-files/{mapId}";
            return await _webApiClient.UploadDataAsync<byte[], ErrorModel>(url, fileName).ConfigureAwait(false);
        }

        public async Task<ChangeIcon[]> UploadResourceIcon(MapIconUpdateModel[] payload)
        {
            var url = $"/AppServer/api/v1/map-icon-files";
            // Posts an array of icon updates and gets an array of ChangeIcon back, on the same
            // route that GetResourceIcon reads with a GET.
            return await _webApiClient.PostAsync<ChangeIcon[], MapIconUpdateModel[]>(url, payload, throwExceptionForFailedResult: false).ConfigureAwait(false);
        }

        public async Task<ChangeIcon[]> GetResourceIcon()
        {
             var url = $"/AppServer/api/v1/map-icon-files";
            return await _webApiClient.GetAsync<ChangeIcon[]>(url).ConfigureAwait(false);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.Maps;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Map management through the API, including the map file and the resource icons.
    /// </summary>
    public interface IMapService
    {
        /// <summary>
        /// Create new map by API, map config is param
        /// </summary>
        /// <param name="mapModel"> map config data </param>
        Task<CreateResponse> CreateMap(MapCommonModel mapModel);

        /// <summary>
        /// Update map config by API, map config is param
        /// </summary>
        /// <param name="mapModel"> map config data </param>
        Task<bool> UpdateMap(MapCommonModel mapModel);

        /// <summary>
        /// Update map visibility
        /// </summary>
        /// <param name="id">map ID</param>
        /// <param name="visibility"> map visibility </param>
        Task<bool> UpdatedMapVisibility(Guid id, bool visibility);

        /// <summary>
        /// Detele the map
        /// </summary>
        /// <param name="mapId"> map ID </param>
        Task<bool> DeleteMap(Guid mapId);

        /// <summary>
        /// Upload the map file
        /// </summary>
        /// <param name="mapId">map ID</param>
        /// <param name="file">file path</param>
        Task<ResponseModel<byte[], ErrorModel>> UploadMapFile(Guid mapId, string file);

        /// <summary>
        /// Upload Resource Svg Icon
        /// </summary>
        /// <param name="payload">icon updates for the resources</param>
        Task<ChangeIcon[]> UploadResourceIcon(MapIconUpdateModel[] payload);

        /// <summary>
        /// Get Resource Svg Icon
        /// </summary>
        /// <returns>List of icons metadata</returns>
        Task<ChangeIcon[]?> GetResourceIcon();
    }
}

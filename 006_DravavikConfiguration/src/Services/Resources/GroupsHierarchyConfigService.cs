/*
 * Reads resource groups and their hierarchy from the server and saves group-node changes, choosing
 * between two routes for the flat tree from the server features last reported. The constructor
 * subscribes to the supported-features stream and stores each emitted value, so
 * GetResourceGroupsFlatTree sees whichever value came most recently.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.Resources
{
    public class GroupsHierarchyConfigService : IGroupsHierarchyConfigService
    {
        private readonly IWebApiClient _webApiClient;
        private ServerFeatures _serverFeatures ;

        public GroupsHierarchyConfigService(IWebApiClient webApiClient, IAppVersionHandler appVersionHandler)
        {
            _webApiClient = webApiClient;
            // The subscription lasts for the life of the service; each emission simply overwrites
            // the stored features.
            appVersionHandler.SupportedFeaturesStream.Subscribe(v => _serverFeatures = v);
        }

        public async Task<List<ResourceModel>> GetAllResourceGroups()
        {
            var url = "/AppServer/api/v1/resource-groups";
            return await _webApiClient.GetAsync<List<ResourceModel>>(url);
        }

        public async Task<GroupHierarchyModel> GetResourceGroupsNestedTree()
        {
            var url = "/AppServer/api/v1/resource-groups/tree";
            return await _webApiClient.GetAsync<GroupHierarchyModel>(url);
        }

        public async Task<List<GroupHierarchyModel>> GetResourceGroupsFlatTree()
        {
            // When TwoWayAudioSupported is true the versioned route is used, otherwise the plain
            // one; the choice is made on every call, so a later features update changes the route.
            var url = _serverFeatures.TwoWayAudioSupported ? "/AppServer/api/v1/resource-groups/tree-all-resource-items/version/25.100" : "/AppServer/api/v1/resource-groups/tree-all-resource-items";
            return await _webApiClient.GetAsync<List<GroupHierarchyModel>>(url);
        }

        public async Task<ResponseModel<ResponseStatus, ErrorModel>> AddResourceGroupsNodeUrl(
            List<GroupHierarchyModelBase> resourceGroupsNode)
        {
            var url = $"/AppServer/api/v1/resource-groups/resource-group-node";
            // Uses the client variant that returns a ResponseModel typed with ResponseStatus and
            // ErrorModel rather than a bool, so callers can read an error model when the save
            // fails.
            return await _webApiClient.PutAsyncWithErrorResponse<ResponseStatus, ErrorModel, List<GroupHierarchyModelBase>>(url, resourceGroupsNode);
        }
    }
}

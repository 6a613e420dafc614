using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Provides resource group hierarchy information.
    /// </summary>
    public interface IGroupsHierarchyConfigService
    {
        /// <summary>
        /// Gets a list of all resource groups
        /// </summary>
        Task<List<ResourceModel>> GetAllResourceGroups();

        /// <summary>
        /// Get a nested model for a resource groups tree
        /// </summary>
        Task<GroupHierarchyModel> GetResourceGroupsNestedTree();

        /// <summary>
        /// Get a flat list for a resource group tree
        /// </summary>
        Task<List<GroupHierarchyModel>> GetResourceGroupsFlatTree();

        /// <summary>
        /// Add a node url for resource group tree nodes
        /// </summary>
        /// <param name="resourceGroupsNode"></param>
        Task<ResponseModel<ResponseStatus, ErrorModel>> AddResourceGroupsNodeUrl(List<GroupHierarchyModelBase> resourceGroupsNode);
    }
}

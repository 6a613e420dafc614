/*
 * Declares cluster operations: listing clusters, fetching one by Guid, creating one from a
 * CreateClutser model, updating by id with that same model type, and deleting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IClusterService
    {
        Task<List<ClusterModel>> GetClusters();
        Task<ClusterModel> GetCluster(Guid clusterId);
        Task<CreateClutserResponse> CreateCluster(CreateClutser createClutser);
        Task<bool> UpdateCluster(Guid clusterId, CreateClutser createClutser);
        Task<bool> DeleteCluster(Guid clusterId);
    }
}

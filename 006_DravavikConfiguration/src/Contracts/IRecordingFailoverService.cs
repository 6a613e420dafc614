/*
 * Declares asynchronous operations to list clusters, fetch one by id, create, update and delete
 * them, with update and delete reporting success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Configuration.Models;
namespace Dravavik.Configuration.Contracts
{
    public interface IRecordingFailoverService
    {
        Task<List<ClusterModel>> GetClusters();
        Task<ClusterModel> GetCluster(Guid clusterId);
        Task<CreateClutserResponse> CreateCluster(CreateClutser createClutser);
        Task<bool> UpdateCluster(Guid clusterId,CreateClutser createClutser);
        Task<bool> DeleteCluster(Guid clusterId);
    }
}

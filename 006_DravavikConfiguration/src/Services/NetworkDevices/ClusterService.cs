/*
 * Wraps cluster create, read, update and delete calls against one REST resource, delegating each
 * to the injected web API client. Single-cluster operations address the resource by appending the
 * cluster Guid to ClusterUrl, while listing and creation use the bare collection path. Create and
 * update send the same payload type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.NetworkDevices
{
    /// <summary>
    /// Provides methods for managing Cluster.
    /// </summary>
    internal class ClusterService : IClusterService
    {
        /// <summary>
        /// Collection path for every cluster request; per-cluster paths add /{clusterId}.
        /// </summary>
        private const string ClusterUrl = "/AppServer/api/v1/rnvr-cluster";

        private readonly IWebApiClient _webApiClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterService"/> class.
        /// </summary>
        public ClusterService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        /// <inheritdoc />
        public async Task<ClusterModel?> GetCluster(Guid clusterId)
        {
            var commandUrl = $"{ClusterUrl}/{clusterId}";
            return await _webApiClient.GetAsync<ClusterModel>(commandUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<List<ClusterModel>?> GetClusters()
        {
            return await _webApiClient.GetAsync<List<ClusterModel>?>(ClusterUrl).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<CreateClutserResponse?> CreateCluster(CreateClutser createClutser)
        {
            // Create posts to the collection and returns the server's response object, which may
            // be null.
            return await _webApiClient.PostAsync<CreateClutserResponse, CreateClutser>(ClusterUrl, createClutser, CancellationToken.None, false).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> UpdateCluster(Guid clusterId, CreateClutser createClutser)
        {
            var commandUrl = $"{ClusterUrl}/{clusterId}";
            // Update sends the creation payload by PUT to the Guid path and reports success as a
            // bool.
            return await _webApiClient.PutAsync(commandUrl, createClutser).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<bool> DeleteCluster(Guid clusterId)
        {
            var commandUrl = $"{ClusterUrl}/{clusterId}";
            // Delete targets the same Guid path that GetCluster reads.
            return await _webApiClient.DeleteAsync(commandUrl).ConfigureAwait(false);
        }
    }
}

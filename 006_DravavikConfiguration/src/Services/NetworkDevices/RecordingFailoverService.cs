/*
 * Wraps the cluster REST endpoint through the injected web API client. List and create call the
 * base path, while get, update and delete add the cluster id to it. Every call passes
 * CancellationToken.None, so callers cannot cancel a request, and ConfigureAwait(false) means the
 * code does not resume on the caller's context. Update and delete return the client's boolean
 * result as it is.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.NetworkDevices;

internal class RecordingFailoverService : Contracts.IRecordingFailoverService
{
    private const string RNVR_CLUSTER_URL = "/AppServer/api/v1/rnvr-cluster";

    private readonly IWebApiClient _webApiClient;

    public RecordingFailoverService(IWebApiClient webApiClient)
    {
        _webApiClient = webApiClient;
    }

    public async Task<ClusterModel> GetCluster(Guid clusterId)
    {
        // For example, a cluster id gives the base path, a slash, then the guid in its default
        // hyphenated form.
        var url = $"{RNVR_CLUSTER_URL}/{clusterId}";
        return await _webApiClient.GetAsync<ClusterModel>(url, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<List<ClusterModel>> GetClusters()
    {
        return await _webApiClient.GetAsync<List<ClusterModel>>(RNVR_CLUSTER_URL, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<CreateClutserResponse> CreateCluster(CreateClutser createClutser)
    {
        // The same CreateClutser shape serves as the body for both create and update. Only create
        // returns a typed response object.
        return await _webApiClient.PostAsync<CreateClutserResponse, CreateClutser>(RNVR_CLUSTER_URL, createClutser, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> UpdateCluster(Guid clusterId, CreateClutser createClutser)
    {
        var url = $"{RNVR_CLUSTER_URL}/{clusterId}";
        return await _webApiClient.PutAsync(url, createClutser, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> DeleteCluster(Guid clusterId)
    {
        var url = $"{RNVR_CLUSTER_URL}/{clusterId}";
        return await _webApiClient.DeleteAsync(url, CancellationToken.None).ConfigureAwait(false);
    }
}

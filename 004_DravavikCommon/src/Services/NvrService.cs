/*
 * Wraps the NVR REST endpoints under HttpEndpointConstants.NVRS in async methods that build a
 * route and hand it to IWebApiClient. Recording storage is also cached per source id: entries
 * arrive from the resource service's NvrStorageStream and from GetRecordingStorage fetches, and
 * one lock guards the dictionary against both writers. GetRecordingStorage is the only method that
 * takes a CancellationToken; every other call passes CancellationToken.None. The cache is emptied
 * only by ClearStoredRecordingStorage, and the write methods here leave cached entries as they
 * are.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.NVR;
namespace Dravavik.Common.Services;

public class NvrService : INvrService
{
    private readonly IWebApiClient _webApiClient;
    private readonly IResourceService _resourceService;
    /// <summary>
    /// Keyed by RecordingStorage.SourceId, so a later storage with the same id replaces the earlier
    /// one instead of adding a duplicate.
    /// </summary>
    private Dictionary<Guid, RecordingStorage> _NvrRecordingStorages = [];
    /// <summary>
    /// Guards every read and write of the dictionary, because the stream callback and awaited API
    /// calls can touch it from different threads.
    /// </summary>
    private readonly object _NvrRecordingStoragesLock = new();

    #region Constructor
    public NvrService(IWebApiClient webApiClient, IResourceService resourceService)
    {
        _webApiClient = webApiClient;
        _resourceService = resourceService;

        // Each published batch is merged into the cache item by item, so storages missing from a
        // batch keep their earlier entries.
        _resourceService.NvrStorageStream.Subscribe(storages =>
        {
            foreach (var storage in storages)
                AddOrUpdateRecordingStorageCache(storage);
        });
    }
    #endregion

    #region Private Methods

    private void AddOrUpdateRecordingStorageCache(RecordingStorage storage)
    {
        // The storage must carry a SourceId; if it is null, .Value throws
        // InvalidOperationException before the lock is taken and nothing is cached.
        var sourceId = storage.SourceId!.Value;
        lock (_NvrRecordingStoragesLock)
            _NvrRecordingStorages[sourceId] = storage;
    }

    #endregion

    #region API Methods
    public async Task<RecordingStorage?> GetRecordingStorage(Guid id, CancellationToken ct)
    {
        // A cache hit returns at once with no request, so ct is only observed on a miss.
        lock (_NvrRecordingStoragesLock)
        {
            if (_NvrRecordingStorages.TryGetValue(id, out var storage))
                return storage;
        }

        // For an id such as 3f2a…, this yields "{NVRS}/3f2a…/recording-storage", the same route
        // the enable and add-drive methods POST to.
        string endPoint = $"{HttpEndpointConstants.NVRS}/{id}/recording-storage";
        var recordingStorage = await _webApiClient.GetAsync<RecordingStorage>(endPoint, ct).ConfigureAwait(false);

        if (recordingStorage != null)
        {
            // Stamping the requested id makes the cache key equal the lookup key and satisfies the
            // SourceId precondition in AddOrUpdateRecordingStorageCache; a null result is not
            // cached, so the next call asks the server again.
            recordingStorage.SourceId = id;
            AddOrUpdateRecordingStorageCache(recordingStorage);
        }

        return recordingStorage;
    }

    public void ClearStoredRecordingStorage()
    {
        lock (_NvrRecordingStoragesLock)
            _NvrRecordingStorages.Clear();
    }

    public async Task<NvrStatistics> LoadNvrsStatistics(string? id = null)
    {
        // A null id selects the collection-level "{NVRS}/statistics" route; otherwise the id
        // string is placed as a path segment, e.g. "{NVRS}/abc/statistics".
        string endpoint = id == null ? $"{HttpEndpointConstants.NVRS}/statistics" : $"{HttpEndpointConstants.NVRS}/{id}/statistics";
        return await _webApiClient.GetAsync<NvrStatistics>(endpoint, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> SaveNvrData(NvrSaveModel model)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{model.Id}";
        // The route comes from model.Id, so the model must carry the target NVR's id.
        return await _webApiClient.PutAsync<NvrSaveModel>(endpoint, model, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> DeleteNvr(Guid id)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{id}";
        return await _webApiClient.DeleteAsync(endpoint, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ResponseModel<AddResponseModel, ErrorModel>?> AddNvr(AddDiscoveredNvrModel model)
    {
        var endpoint = $"{HttpEndpointConstants.NVRS}";
        // The result pairs a success payload with an ErrorModel, so a caller can read the server's
        // error body instead of a bare bool; the whole response may also be null.
        return await _webApiClient.PostAsyncWithErrorResponse<AddResponseModel, ErrorModel, AddDiscoveredNvrModel>(endpoint, model, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> UpdateNvrRemoteSetting(List<NetworkInterface> model, Guid id)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{id}/physical-network-interfaces";
        // The same route serves the read in NvrPhysicalNetworkInterfaces; here the full interface
        // list is sent with PUT.
        return await _webApiClient.PutAsync<bool, List<NetworkInterface>>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<bool> NvrRecordingStorageAssignAll(Guid id)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{id}/recording-storage/all";
        // POST with no body to the "/all" sub-route of the NVR's recording storage.
        return await _webApiClient.PostAsync<bool>(endpoint, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> NvrRecordingStorageEnable(VolumePayload model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage";
        // The returned ErrorModel is the call's outcome, and callers inspect it rather than a
        // bool.
        return await _webApiClient.PostAsync<ErrorModel, VolumePayload>(endpoint, model, CancellationToken.None, true).ConfigureAwait(false);
    }

    public async Task<bool> NvrRecordingStorageUpdate(VolumePayload model, Guid nvrId, Guid storageId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/{storageId}";
        // Storage-level route: both the NVR id and the storage id appear in the path.
        return await _webApiClient.PutAsync<bool, VolumePayload>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<bool> NvrRecordingStorageDelete(Guid nvrId, Guid storageId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/{storageId}";
        return await _webApiClient.DeleteAsync(endpoint, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<List<NetworkInterface>?> NvrPhysicalNetworkInterfaces(Guid id)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{id}/physical-network-interfaces";
        return await _webApiClient.GetAsync<List<NetworkInterface>>(endpoint, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<bool> NvrPatchCredentials(ChangeCredentialReqModel model, Guid id)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{id}";
        // PATCH on the NVR root route, which SaveNvrData also uses with PUT and DeleteNvr with
        // DELETE.
        return await _webApiClient.PatchAsync(endpoint, model, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ResponseModel<string, ErrorModel>?> TestConnection(NetworkDriveTestConnectionPayload model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/network-mapping/test";
        // Both TestConnection overloads hit the same route; the compile-time payload type picks
        // the overload and the generic body type.
        return await _webApiClient.PostAsyncWithErrorResponse<string, ErrorModel, NetworkDriveTestConnectionPayload>(endpoint, model, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ResponseModel<string, ErrorModel>?> TestConnection(NetworkCloudDriveTestConnectionPayload model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/network-mapping/test";
        return await _webApiClient.PostAsyncWithErrorResponse<string, ErrorModel, NetworkCloudDriveTestConnectionPayload>(endpoint, model, CancellationToken.None).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> AddNetworkDrive(AddArchiveDrivePayload model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage";
        // Sends the same request as AddArchiveDrive, the same POST route and payload type.
        return await _webApiClient.PostAsync<ErrorModel, AddArchiveDrivePayload>(endpoint, model, CancellationToken.None, true).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> AddArchiveDrive(AddArchiveDrivePayload model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage";
        return await _webApiClient.PostAsync<ErrorModel, AddArchiveDrivePayload>(endpoint, model, CancellationToken.None, true).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> AddCloudArchiveDrive(AddCloudArchiveDrivePayload model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage";
        // Same POST route as the other add methods, differing only in the cloud payload type.
        return await _webApiClient.PostAsync<ErrorModel, AddCloudArchiveDrivePayload>(endpoint, model, CancellationToken.None, true).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> UpdateCloudArchiveDrive(AddCloudArchiveDrivePayload model, Guid nvrId, Guid volumeId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/{volumeId}";
        // Shares the storage-id route with NvrRecordingStorageUpdate, UpdateArchiveDrive and the
        // network-drive updates; only the body type differs.
        return await _webApiClient.PutAsync<ErrorModel, AddCloudArchiveDrivePayload>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> UpdateArchiveDrive(AddArchiveDrivePayload model, Guid nvrId, Guid volumeId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/{volumeId}";
        return await _webApiClient.PutAsync<ErrorModel, AddArchiveDrivePayload>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> EditCredential(NetworkDriveTestConnectionPayload model, Guid nvrId, Guid volumeId)
    {
        // Credential changes use a dedicated "credential-update" sub-route keyed by volume id,
        // separate from the general update route.
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/credential-update/{volumeId}";
        return await _webApiClient.PutAsync<ErrorModel, NetworkDriveTestConnectionPayload>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> EditCredential(NetworkCloudDriveTestConnectionPayload model, Guid nvrId, Guid volumeId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/credential-update/{volumeId}";
        return await _webApiClient.PutAsync<ErrorModel, NetworkCloudDriveTestConnectionPayload>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> UpdateNetworkArchiveDrive(UpdateNetworkDriveModel model, Guid nvrId, Guid storageId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/{storageId}";
        return await _webApiClient.PutAsync<ErrorModel, UpdateNetworkDriveModel>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<ErrorModel?> NvrNetworkRecordingStorageUpdate(AddNetworkDriveModel model, Guid nvrId, Guid storageId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/{storageId}";
        // Same route as UpdateNetworkArchiveDrive, but sent with an AddNetworkDriveModel body.
        return await _webApiClient.PutAsync<ErrorModel, AddNetworkDriveModel>(endpoint, model, CancellationToken.None, false).ConfigureAwait(false);
    }

    public async Task<bool> NvrStorageExpectedRetentionUpdate(RecordingStorageExpectedRetention model, Guid nvrId)
    {
        string endpoint = $"{HttpEndpointConstants.NVRS}/{nvrId}/recording-storage/properties";
        // PATCH targets the NVR-wide "properties" route, so no storage id is involved.
        return await _webApiClient.PatchAsync<RecordingStorageExpectedRetention>(endpoint, model, CancellationToken.None).ConfigureAwait(false);
    }
    #endregion
}

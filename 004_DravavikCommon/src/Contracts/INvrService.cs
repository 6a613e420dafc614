/*
 * Manages NVRs and their storage: statistics, recording storage, create, save and delete, network
 * interfaces, credentials, and archive or network or cloud drives. Calls about a storage or volume
 * under an NVR pass the NVR Guid and the child Guid as separate arguments. Failures come back in
 * different forms: a bool, an ErrorModel, or a ResponseModel that holds either a result or an
 * ErrorModel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.NVR;

namespace Dravavik.Common.Contracts
{
    public interface INvrService
    {
        /// <summary>
        /// id defaults to null, so a caller can request statistics without naming an NVR.
        /// </summary>
        Task<NvrStatistics> LoadNvrsStatistics(string id = null);
        /// <summary>
        /// Takes a CancellationToken, so a caller can cancel the storage request while it is still
        /// running.
        /// </summary>
        Task<RecordingStorage> GetRecordingStorage(Guid id, CancellationToken ct);
        void ClearStoredRecordingStorage();
        Task<bool> SaveNvrData(NvrSaveModel model);
        Task<bool> DeleteNvr(Guid id);
        /// <summary>
        /// On success the ResponseModel carries an AddResponseModel, and on failure it carries an
        /// ErrorModel.
        /// </summary>
        Task<ResponseModel<AddResponseModel, ErrorModel>> AddNvr(AddDiscoveredNvrModel model);
        Task<bool> UpdateNvrRemoteSetting(List<NetworkInterface> model, Guid id);
        Task<bool> NvrRecordingStorageAssignAll(Guid id);
        Task<ErrorModel> NvrRecordingStorageEnable(VolumePayload model, Guid nvrId);
        Task<bool> NvrRecordingStorageUpdate(VolumePayload model, Guid nvrId, Guid storageId);
        Task<bool> NvrRecordingStorageDelete(Guid nvrId, Guid storageId);
        Task<bool> NvrPatchCredentials(ChangeCredentialReqModel model, Guid id);
        Task<List<NetworkInterface>> NvrPhysicalNetworkInterfaces(Guid id);
        /// <summary>
        /// Overloaded on the payload type: this one takes a network drive payload and the next
        /// takes a cloud drive payload, and both return the same ResponseModel of string or
        /// ErrorModel.
        /// </summary>
        Task<ResponseModel<string, ErrorModel>> TestConnection(NetworkDriveTestConnectionPayload model, Guid nvrId);
        Task<ResponseModel<string, ErrorModel>> TestConnection(NetworkCloudDriveTestConnectionPayload model, Guid nvrId);
        /// <summary>
        /// AddNetworkDrive and AddArchiveDrive take the same AddArchiveDrivePayload and differ only
        /// in the operation named.
        /// </summary>
        Task<ErrorModel> AddNetworkDrive(AddArchiveDrivePayload model, Guid nvrId);
        Task<ErrorModel> AddArchiveDrive(AddArchiveDrivePayload model, Guid nvrId);
        Task<ErrorModel> UpdateArchiveDrive(AddArchiveDrivePayload model, Guid nvrId, Guid volumeId);
        Task<ErrorModel> AddCloudArchiveDrive(AddCloudArchiveDrivePayload model, Guid nvrId);
        Task<ErrorModel> UpdateCloudArchiveDrive(AddCloudArchiveDrivePayload model, Guid nvrId, Guid volumeId);
        Task<ErrorModel> UpdateNetworkArchiveDrive(UpdateNetworkDriveModel model, Guid nvrId, Guid volumeId);
        /// <summary>
        /// Overloaded like TestConnection: the payload type selects network drive or cloud drive
        /// credentials for the volume with that nvrId and volumeId.
        /// </summary>
        Task<ErrorModel> EditCredential(NetworkDriveTestConnectionPayload model, Guid nvrId, Guid volumeId);
        Task<ErrorModel> EditCredential(NetworkCloudDriveTestConnectionPayload model, Guid nvrId, Guid volumeId);
        /// <summary>
        /// Unlike NvrRecordingStorageUpdate, which returns a bool, this network variant returns an
        /// ErrorModel.
        /// </summary>
        Task<ErrorModel> NvrNetworkRecordingStorageUpdate(AddNetworkDriveModel model, Guid nvrId, Guid storageId);
        Task<bool> NvrStorageExpectedRetentionUpdate(RecordingStorageExpectedRetention model, Guid nvrId);
    }
}

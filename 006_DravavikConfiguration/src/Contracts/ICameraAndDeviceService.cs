/*
 * Declares device management operations: listing configured and discovered devices, creating
 * devices singly or in bulk under an NVR id, saving them, deleting and moving them in bulk, and
 * changing credentials, network interfaces, event modes and ONVIF profile preferences. Each bulk
 * member takes a BulkOperation wrapping a request type of its own for adding, deleting or moving.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Configuration.Contracts
{
    public interface ICameraAndDeviceService
    {
        Task<List<Device>> GetDevices();
        Task<List<DiscoveredDeviceInfo>> GetDiscoveredDevices();
        Task<bool> CreateBulkDevice(Guid nvrId, BulkOperation<AddServerBulkRequest> bulkOperation);
        Task<bool> SetDefaultPassword(DefaultPasswordRequest defaultPasswordRequest);
        /// <summary>
        /// Single creation returns a CreateServerRespModel, whereas CreateBulkDevice reports only a
        /// bool.
        /// </summary>
        Task<CreateServerRespModel> CreateDevice(Guid nvrId, ManualDeviceCreation server);
        Task<ResponseModel<ResponseStatus, ErrorModel>> SaveDevices(UpdateDeivceReqModel deviceInfo);
        Task<bool> DeleteBulkDevices(BulkOperation<DeleteServerBulkRequest> bulkOperation);
        Task<bool> MoveBulkDevices(BulkOperation<MoveDeviceBulkRequest> bulkOperation);
        /// <summary>
        /// The result is nullable, as are the results of GetDeviceNetworkInterface,
        /// GetDeviceEventModes and GetSupportedOnvifProfiles, so callers must check for null.
        /// </summary>
        Task<List<NVRProviders>?> GetNVRProviders(Guid guid);
        Task<bool> ChangeCredentials(Guid guid, ChangeCredentialReqModel devCredentials);
        Task<List<NetworkInterface>?> GetDeviceNetworkInterface(Guid deviceId);
        Task<bool> ChangeDevNWDetails(Guid deviceId, List<NetworkInterface> networkInterfaces);
        Task<bool> SyncDevice(Guid deviceId);
        Task<DeviceEventModes?> GetDeviceEventModes(Guid deviceId);
        Task<bool> SetDeviceEventModes(Guid deviceId, DeviceEventModes deviceEventModes);

        Task<DeviceExtraCapabilities?> GetSupportedOnvifProfiles(Guid deviceId);
        /// <summary>
        /// The getter returns a non-nullable OnvifVersion, while the setter below returns a
        /// nullable ErrorModel.
        /// </summary>
        Task<OnvifVersion> GetPreferredOnvifProfile(Guid deviceId);
        Task<ErrorModel?> SetPreferredOnvifProfile(Guid deviceId, OnvifVersion onvifProfile);
        /// <summary>
        /// Takes a list of UpdateStreamModel and no device id argument.
        /// </summary>
        Task<bool> SaveGenericStreams(List<UpdateStreamModel> streams);
        Task<bool> ApproveReplaceDevice(Guid deviceid);
    }
}

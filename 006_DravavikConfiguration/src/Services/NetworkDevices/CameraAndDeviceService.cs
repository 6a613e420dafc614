using System;
using System.Collections.Generic;
using System.Diagnostics;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.Services.NetworkDevices
{
    /// <summary>
    /// Client for camera and device routes. The cached device list is reset on logout but no method
    /// here reads or fills it, so every call goes to the server.
    /// </summary>
    [DebuggerDisplay("Name: {GetType().Name}")]
    public class CameraAndDeviceService : ICameraAndDeviceService
    {
        private readonly IWebApiClient _webApiClient;
        private readonly IAuthService _authService;
        private List<Device> _deviceInfoList = null;
        public CameraAndDeviceService(IWebApiClient webApiClient, IAuthService authService)
        {
            _webApiClient = webApiClient;
            _authService = authService;
            // A false login status means logged out; clearing the field drops anything held from
            // the previous session.
            _authService.LoginStatusStream.Subscribe(v =>
            {
                if (!v)
                {
                    _deviceInfoList = null;
                }
            });
        }

        /// <summary>
        /// Method to get devices
        /// </summary>
        /// <returns>returns service response</returns>
        public async System.Threading.Tasks.Task<List<Device>?> GetDevices()
        {
            var apiRoute = "/AppServer/api/v1/devices";
            // The result may be null, so callers must handle a missing list.
            return await _webApiClient.GetAsync<List<Device>?>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Get discovered devices 
        /// </summary>
        /// <returns>Discovered devices</returns>
        public async System.Threading.Tasks.Task<List<DiscoveredDeviceInfo>?> GetDiscoveredDevices()
        {
            var apiRoute = "/AppServer/api/v1/discovery/devices";
            return await _webApiClient.GetAsync<List<DiscoveredDeviceInfo>>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Create bulk devices
        /// </summary>
        /// <param name="nvrId">nvr id</param>
        /// <param name="bulkOperation">bulk add server request</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> CreateBulkDevice(System.Guid nvrId, BulkOperation<AddServerBulkRequest> bulkOperation)
        {
            // All devices in the bulk request are added under the one server given by nvrId.
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/devices/bulk-add", nvrId);
            return await _webApiClient.PostAsync<BulkOperation<AddServerBulkRequest>>(apiRoute, bulkOperation).ConfigureAwait(false);
        }



        /// <summary>
        /// Set Default Credential
        /// </summary>
        /// <param name="defaultPasswordRequest">default Credential</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> SetDefaultPassword(DefaultPasswordRequest defaultPasswordRequest)
        {
            // The route has no placeholders, so string.Format returns it unchanged.
            var apiRoute = string.Format("/AppServer/api/v1/devices/default-password");
            return await _webApiClient.PostAsync<DefaultPasswordRequest>(apiRoute, defaultPasswordRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Create device
        /// </summary>
        /// <param name="nvrId">nvr id</param>
        /// <param name="server">device</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<CreateServerRespModel?> CreateDevice(System.Guid nvrId, ManualDeviceCreation server)
        {
            // The route depends on the runtime type of the request. The mobile and stream-only
            // checks must come before the fallback, and any other subtype goes to the custom
            // route.
            string apiRoute;
            if(server is MobileDeviceCreation)
            {
                apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/mobile", nvrId);
            }
            else if(server is GenericDeviceCreation)
            {
                apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/devices/stream-only", nvrId);
            }
            else
            {
                apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/devices/custom", nvrId);
            }
            // The extra true argument is passed only on create calls here, the same way as for
            // gateway creation.
            return await _webApiClient.PostAsync<CreateServerRespModel,ManualDeviceCreation>(apiRoute, server, System.Threading.CancellationToken.None, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Save Device
        /// </summary>
        /// <param name="deviceInfo">device to save</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<ResponseModel<ResponseStatus, ErrorModel>> SaveDevices(UpdateDeivceReqModel deviceInfo)
        {
            // The device id is taken from the request body, so the route and body always name the
            // same device.
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}", deviceInfo.Id);
            // The error-response variant lets the caller show the server's error details instead
            // of a bare false.
            return await _webApiClient.PutAsyncWithErrorResponse<ResponseStatus, ErrorModel, UpdateDeivceReqModel>(apiRoute, deviceInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete bulk camera
        /// </summary>
        /// <param name="bulkOperation">bulk delete request</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> DeleteBulkDevices(BulkOperation<DeleteServerBulkRequest> bulkOperation)
        {
            // Bulk delete uses POST with a body, because the request carries many devices at once.
            var apiRoute = string.Format("/AppServer/api/v1/devices/bulk-delete");
            return await _webApiClient.PostAsync<BulkOperation<DeleteServerBulkRequest>>(apiRoute, bulkOperation).ConfigureAwait(false);
        }
        /// <summary>
        /// Move bulk cameras
        /// </summary>
        /// <param name="bulkOperation">bulk move request</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> MoveBulkDevices(BulkOperation<MoveDeviceBulkRequest> bulkOperation)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/bulk-move");
            return await _webApiClient.PostAsync<BulkOperation<MoveDeviceBulkRequest>>(apiRoute, bulkOperation).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Nvr Providers
        /// </summary>
        /// <param name="guid">Nvr Id</param>
        /// <returns>Nvr providers</returns>
        public async System.Threading.Tasks.Task<List<NVRProviders>?> GetNVRProviders(System.Guid guid)
        {
            var apiRoute = string.Format("/AppServer/api/v1/nvrs/{0}/providers", guid);
            return await _webApiClient.GetAsync<List<NVRProviders>>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Change Credentials
        /// </summary>
        /// <param name="guid">Device Id</param>
        /// <param name="devCredentials">Credential</param>
        /// <returns>sucess or failure</returns>
        public async System.Threading.Tasks.Task<bool> ChangeCredentials(System.Guid guid, ChangeCredentialReqModel devCredentials)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}", guid);
            // PATCH to the device's own route sends only the credential fields, so the rest of the
            // device record stays unchanged.
            return await _webApiClient.PatchAsync<ChangeCredentialReqModel>(apiRoute, devCredentials).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Network Interface
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <returns>Network Interface</returns>
        public async System.Threading.Tasks.Task<List<NetworkInterface>?> GetDeviceNetworkInterface(System.Guid deviceId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/physical-network-interfaces", deviceId);
            return await _webApiClient.GetAsync<List<NetworkInterface>?>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Change Network Interface
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="networkInterfaces">Network Interface</param>
        /// <returns>Success or failure</returns>
        public async System.Threading.Tasks.Task<bool> ChangeDevNWDetails(System.Guid deviceId, List<NetworkInterface> networkInterfaces)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/physical-network-interfaces", deviceId);
            // The same route serves GET and PUT; the PUT sends the whole interface list back, not
            // one entry.
            return await _webApiClient.PutAsync<List<NetworkInterface>>(apiRoute, networkInterfaces).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronize Device Cloud Data
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <returns>Success or failure</returns>
        public async System.Threading.Tasks.Task<bool> SyncDevice(System.Guid deviceId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/sync", deviceId);
            // POST with no body; the device id in the route is all the server needs.
            return await _webApiClient.PostApiAsync(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Device Event Modes
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <returns>Success or Failure</returns>
        public async System.Threading.Tasks.Task<DeviceEventModes> GetDeviceEventModes(System.Guid deviceId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/event-mode", deviceId);
            return await _webApiClient.GetAsync<DeviceEventModes>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Change Event Mode Details
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="deviceEventModes">Device Event Mode</param>
        /// <returns>Success or failure</returns>
        public async System.Threading.Tasks.Task<bool> SetDeviceEventModes(System.Guid deviceId, DeviceEventModes deviceEventModes)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/event-mode", deviceId);
            // Event modes are read with GET but written with POST on the same route.
            return await _webApiClient.PostAsync<DeviceEventModes>(apiRoute, deviceEventModes).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Supported Onvif Profiles
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <returns>Profiles</returns>
        public async System.Threading.Tasks.Task<DeviceExtraCapabilities> GetSupportedOnvifProfiles(System.Guid deviceId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/extra-capabilities", deviceId);
            // Supported profiles come from the extra-capabilities route, so this returns the whole
            // capabilities model.
            return await _webApiClient.GetAsync<DeviceExtraCapabilities>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Get Preferred Onvif Profile
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <returns>preferred onvif profile</returns>
        public async System.Threading.Tasks.Task<OnvifVersion> GetPreferredOnvifProfile(System.Guid deviceId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/preferred-service-version", deviceId);
            return await _webApiClient.GetAsync<OnvifVersion>(apiRoute).ConfigureAwait(false);
        }

        /// <summary>
        /// Set Preferred Onvif Profile
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="onvifProfile">Onvif Profile</param>
        public async System.Threading.Tasks.Task<ErrorModel> SetPreferredOnvifProfile(System.Guid deviceId, OnvifVersion onvifProfile)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/preferred-service-version", deviceId);
            // Unlike the other updates, this returns the server's error model rather than a
            // success flag.
            return await _webApiClient.PutAsync< ErrorModel,OnvifVersion>(apiRoute, onvifProfile).ConfigureAwait(false);
        }

        /// <summary>
        /// Save Generic Streams
        /// </summary>
        /// <param name="streams">stream to save</param>
        /// <returns>success or failure</returns>
        public async System.Threading.Tasks.Task<bool> SaveGenericStreams(List<UpdateStreamModel> streams)
        {
            var apiRoute = "/AppServer/api/v1/generic-streams";
            return await _webApiClient.PutAsync(apiRoute, streams).ConfigureAwait(false);
        }

        /// <summary>
        /// Approve Replace Device
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <returns>Success or failure</returns>
        public async System.Threading.Tasks.Task<bool> ApproveReplaceDevice(System.Guid deviceId)
        {
            var apiRoute = string.Format("/AppServer/api/v1/devices/{0}/approve-unique-id", deviceId);
            // The device id is also sent as the body, besides being in the route.
            return await _webApiClient.PutAsync(apiRoute, deviceId).ConfigureAwait(false);
        }
    }
}

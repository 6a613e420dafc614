/*
 * Fetches discovery data from the app server through the shared web API client: the managed device
 * list, discovered NVRs, discovered gateways and a combined discovery model. The device list is
 * cached after the first successful fetch and reused, while the NVR and gateway lookups request
 * fresh data on each call and honour the caller's cancellation token. A subscription to the auth
 * service's login status clears the cached lists when the status turns false, so one session's
 * data is not served in the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services.NetworkDevices
{
    [DebuggerDisplay("Name: {GetType().Name}")]
    public class DeviceDiscoveryService : IDeviceDiscoveryService
    {
        private readonly IWebApiClient _webApiClient;
        private readonly IAuthService _authService;
        /// <summary>
        /// Device list cache; null means no fetch has succeeded yet or the session has ended.
        /// </summary>
        private List<DeviceInfo> _deviceInfoList = null;
        private List<DeviceDetails>? _nvrInfoList = null;
        private List<DeviceDetails>? _gatewayList = null;
        public DeviceDiscoveryService(IWebApiClient webApiClient, IAuthService authService)
        {
            _webApiClient = webApiClient;
            _authService = authService;
            // Runs for each login status value; only false (logged out) resets the lists, and a
            // true value leaves them as they are.
            _authService.LoginStatusStream.Subscribe(v =>
            {
                if (!v)
                {
                    _deviceInfoList = null;
                    _nvrInfoList = null;
                    _gatewayList = null;
                }
            });
        }

        /// <summary>
        /// Method to get devices
        /// </summary>
        /// <returns>returns service response</returns>
        public async System.Threading.Tasks.Task<List<DeviceInfo>>? GetDevices()
        {
            var apiRoute = "/AppServer/api/v1/devices";
            // Only the first call, or the first after a logout, reaches the server; for example,
            // two calls in one session make one GET.
            if (_deviceInfoList == null)
            {
                var response = await _webApiClient.GetAsync<List<DeviceInfo>>(apiRoute).ConfigureAwait(false);
                // The ! only silences the nullable warning, so a null response leaves the cache
                // null and the next call tries again.
                _deviceInfoList = response!;
            }
            return _deviceInfoList;
        }

        /// <summary>
        /// Get List of Nvrs
        /// </summary>
        /// <param name="cts">cancellation token</param>
        /// <returns>List of Nvrs</returns>
        public async System.Threading.Tasks.Task<List<DeviceDetails>> GetDiscoveredNvrs(System.Threading.CancellationToken cts)
        {

            var apiRoute = "/AppServer/api/v1/discovery/nvrs";
            // Not cached here: each call sends the request again, and cancelling cts abandons it.
            var response = await _webApiClient.GetAsync<List<DeviceDetails>>(apiRoute, cts).ConfigureAwait(false);
            _nvrInfoList = response!;
            return _nvrInfoList;
        }

        /// <summary>
        /// Gets List of Gateways
        /// </summary>
        /// <param name="cts">Cancellation token</param>
        /// <returns>List of Gateways</returns>
        public async System.Threading.Tasks.Task<List<DeviceDetails>> GetDiscoveredGateways(System.Threading.CancellationToken cts)
        {

            var apiRoute = "/AppServer/api/v1/discovery/viconnet-gateway";
            var response = await _webApiClient.GetAsync<List<DeviceDetails>>(apiRoute, cts).ConfigureAwait(false);
            _gatewayList = response!;
            return _gatewayList;
        }

        /// <summary>
        /// Get All Discovery
        /// </summary>
        /// <returns>Discovery model</returns>
        public async System.Threading.Tasks.Task<DeviceDiscovery?> GetAllDeviceDiscovery()
        {
            var apiRoute = "/AppServer/api/v1/discovery";
            return await _webApiClient.GetAsync<DeviceDiscovery?>(apiRoute).ConfigureAwait(false);
        }
    }
}

/*
 * Declares device discovery queries. NVR and gateway discovery take a CancellationToken;
 * GetDevices and GetAllDeviceDiscovery take no arguments.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Contracts
{
    public interface IDeviceDiscoveryService
    {
        Task<List<DeviceInfo>> GetDevices();
        Task<List<DeviceDetails>> GetDiscoveredNvrs(CancellationToken cts);
        Task<List<DeviceDetails>> GetDiscoveredGateways(CancellationToken cts);
        Task<DeviceDiscovery> GetAllDeviceDiscovery();
    }
}

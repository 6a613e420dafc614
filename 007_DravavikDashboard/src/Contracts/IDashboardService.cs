using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Contracts
{
    /// <summary>
    /// Dashboard data contract for the health streams, server lookup, default-password findings,
    /// logged-in users, sampling and alarm counts, plus the actions taken on them.
    /// </summary>
    public interface IDashboardService
    {
        /// <summary>
        /// Returns the names of the device's resources that fall in the given category, as one
        /// string.
        /// </summary>
        string GetDeviceResourceNames(Guid deviceId, ResourceCategory category);

        /// <summary>
        /// Provides a stream of app server health status updates.
        /// </summary>
        /// <remarks>
        /// Subscribe to this observable to receive health statuses of app servers.
        /// </remarks>
        /// <returns>
        /// A stream of health information for app servers.
        /// </returns>
        IObservable<HealthInfo> AppServerHealthStream { get; }

        /// <summary>
        /// Provides a stream of NVR health status updates.
        /// </summary>
        /// <remarks>
        /// Subscribe to this observable to receive updates of NVR health.
        /// </remarks>
        /// <returns>
        /// A stream of health information for NVRs.
        /// </returns>
        IObservable<HealthInfo> NvrHealthStream { get; }

        /// <summary>
        /// Provides a stream of device health status updates.
        /// </summary>
        /// <remarks>
        /// Subscribe to this observable to receive updates of device health.
        /// </remarks>
        /// <returns>
        /// A stream of health information for devices.
        /// </returns>
        IObservable<HealthInfo> DeviceHealthStream { get; }
        /// <summary>
        /// Stream of gateway health updates, in the same HealthInfo shape as the other streams.
        /// </summary>
        IObservable<HealthInfo> GatewayHealthStream { get; }
        /// <summary>
        /// Stream of security health updates, in the same HealthInfo shape as the other streams.
        /// </summary>
        IObservable<HealthInfo> SecurityHealthStream { get; }

        /// <summary>
        /// Provides information about app servers.
        /// </summary>
        /// <remarks>
        /// To get an app server with a given ID, use key for indexation: <code>AppServerInfo[ appServerId ]</code> where <c>appServerId</c> is the ID of the requested app server.
        /// </remarks>
        /// <returns>
        /// A dictionary where keys are the app-server IDs, and values are the app servers.
        /// </returns>
        Dictionary<Guid, AppServer> AppServerInfo { get; }

        /// <summary>
        /// Fetches the users that still have a default password.
        /// </summary>
        Task<DefaultUserPass> GetDefaultPassUser();
        /// <summary>
        /// Fetches the devices that still have a default password.
        /// </summary>
        Task<DefaultPassDevice> GetDefaultPassDevices();
        Task<VirtualSpace> GetAppServerVirtualInfo();
        Task<List<LoggedInUser>> GetLoggedInUser();
        /// <summary>
        /// With no arguments, the call uses type 1, an empty source ID and sample type 10000.
        /// </summary>
        Task<List<DashboardSampling>> GetDashboardSampling(int type = 1, string sourceId = "", int sampleType = 10000);
        Task<int> GetOpenAlarmCount();
        /// <summary>
        /// Takes a Guid ID, whereas the same-named call on ICameraHealthDeviceService takes a
        /// string.
        /// </summary>
        Task<CameraGrid> GetNVRInfo(Guid ID);
       
        /// <summary>
        /// Pairs with LoadResources; the interface fixes no order between the two.
        /// </summary>
        void ClearResources();
        void LoadResources();
        /// <summary>
        /// Returns true or false for the request rather than throwing on a refusal.
        /// </summary>
        Task<bool> ForceLogout(SignoutModel payload);
        /// <summary>
        /// Device ID is passed as a string here, not as a Guid.
        /// </summary>
        Task<bool> RemoveDevicePassword(string ID);
        Task<bool> RemoveUserPassword(string ID);
        Task<bool> RemoveUpdateMessage();

        /// <summary>
        /// Attempts to retrieve valid device and resource information  
        /// associated with the specified system event.
        /// </summary>
        /// <param name="v">System event to retrieve information from.</param>
        /// <param name="IsFilter">Determines if the device type should be filtered.</param>
        /// <returns>Device and resource information included in the event.</returns>
        (Device device, ResourceModel Resource) GetDeviceResourcePair(SystemEvent v, bool IsFilter = true);
    }
}

#region namespace
using Dravavik.Common;

#endregion

namespace Dravavik.Dashboard.Constants
{
    /// <summary>
    /// Constants of dashboard
    /// </summary>
    public class DashboardConstants
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DashboardConstants()
        {
        }

        /// <summary>
        /// Health monitoring
        /// </summary>
        public const string HealthMonitoring = "Health Monitoring";

        /// <summary>
        /// Statistics
        /// </summary>
        public const string Statistics = "Statistics";

        /// <summary>
        /// User Details
        /// </summary>
        public const string UserDetails = "User Details";

        /// <summary>
        /// User
        /// </summary>
        public const string Users = "Users";
        
        /// <summary>
        /// Devices
        /// </summary>
        public const string Devices = "Devices";

        /// <summary>
        /// Dashboard view manager
        /// </summary>
        public const string DashboardViewManager = "DashboardViewManager";

        /// <summary>
        /// Not Recording
        /// </summary>
        public const string NotRecording = "Not Recording";
        /// <summary>
        /// Continuous And Event
        /// </summary>
        public const string ContinuousEvent = "Continuous & Event";
        /// <summary>
        /// Continuous
        /// </summary>
        public const string Continuous = "Continuous";
        /// <summary>
        /// Communication failure code
        /// </summary>
        public const string CommunicationFailure = "12000";

        /// <summary>
        /// Server Unauthorized
        /// </summary>
        public const string ServerUnauthorized = "12020";

        /// <summary>
        /// Failover NVR
        /// </summary>
        public const string FailoverNVR = "Failover NVR";
    }
}

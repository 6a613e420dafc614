namespace Dravavik.Dashboard.Constants
{
    /// <summary>
    /// Dashboard Url's
    /// </summary>
    public class DashboardUrl
    {
        /// <summary>
        /// Internet gate way status API URL
        /// </summary>
        public const string InternetGatewayUrl = "/AppServer/api/v1/internet-gateways";

        /// <summary>
        /// User logged for internet cybersecurity URL
        /// </summary>
        public const string LoggedInUserUrl = "/AppServer/api/v1/cyber-security/get-current-logged-in-users";

        /// <summary>
        /// Default device password API url
        /// </summary>
        public const string DefaultDevicePassWordUrl = "/AppServer/api/v1/cyber-security/default-device-password";

        /// <summary>
        /// Default user password API url
        /// </summary>
        public const string DefaultUserPassUrl = "/AppServer/api/v1/cyber-security/default-user-password";

        /// <summary>
        /// Server virtual space url
        /// </summary>
        public const string AppServerVirtualSpaceUrl = "/AppServer/api/v1/dashboard/destination-path-available-space";

        /// <summary>
        /// Dashboard sampling - AppServer
        /// </summary>
		public const string AppServerDashBoardSampling = "/AppServer/api/v1/dashboard-sampling";

        /// <summary>
        /// NVR statistics URL
        /// </summary>
        public const string NVRDashBoardSampling = "/AppServer/api/v1/nvrs/{0}/statistics";

        /// <summary>
        /// Open alarm count URL
        /// </summary>
        public const string OpenAlaramCount = "/AppServer/api/v1/open-alarm-count";

        /// <summary>
        /// DevicePasswordRemove url
        /// </summary>
        public const string DevicePasswordRemove = "/AppServer/api/v1/cyber-security/device-password-remove/{0}";
        /// <summary>
        /// UserPasswordRemove url
        /// </summary>
        public const string UserPasswordRemove = "/AppServer/api/v1/cyber-security/user-password-remove/{0}";
        /// <summary>
        /// Force Logout url
        /// </summary>
        public const string ForceLogout = "/AppServer/api/v1/force-logout";
        /// <summary>
        /// Remove UpdateMessage url
        /// </summary>
        public const string RemoveUpdateMessage = "/AppServer/api/v1/remove-uppdate-message";
    }
}

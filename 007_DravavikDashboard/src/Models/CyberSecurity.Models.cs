using System.Windows.Input;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// A user session that is signed in now, as get-current-logged-in-users returns it.
    /// ActionDateTime is the login time as text.
    /// </summary>
    public class LoggedInUser : ISupportLazyLoading
    {
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string UserRoles { get; set; }
        public string SessionID { get; set; }
        public string ClientIP { get; set; }
        public string ClientName { get; set; }
        public string ActionDateTime { get; set; }
        public string Duration { get; set; }
        public string DurationTooltip { get; set; }
        public ICommand SignoutCommand { get; set; }
        public bool IsMarked { get; set; }
    }

    /// <summary>
    /// Body of the force-logout request.
    /// </summary>
    public class SignoutModel
    {
        public string UserSessionID { get; set; }
        public string IP { get; set; }
    }

    /// <summary>
    /// Users that still have the default password.
    /// </summary>
    public class DefaultUserPass
    {
        public List<DefaultPassUser> Data { get; set; }
    }

    public class DefaultPassUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public ICommand NavigateToDeviceCommand { get; set; }
        public ICommand ClearMessageCommand { get; set; }
    }

    /// <summary>
    /// Devices that still have the default password.
    /// </summary>
    public class DefaultPassDevice
    {
        public List<SecurityHealthDevices> Data { get; set; }
    }

    public class SecurityHealthDevices
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ClientIPAddress { get; set; }
    }

    /// <summary>
    /// One row of the default-password device list.
    /// </summary>
    public class DeviceDefaultPaswordAlert : ISupportLazyLoading
    {
        public Guid Id { get; set; }
        public string IPAddress { get; set; }
        public string Type { get; set; }
        public string Event { get; set; }
        public string EventStartTime { get; set; }
        public string Remarks { get; set; }
        public string Action { get; set; }
        public ICommand NavigateToDeviceCommand { get; set; }
        public ICommand ClearMessageCommand { get; set; }
        public bool IsMarked { get; set; }
    }
}

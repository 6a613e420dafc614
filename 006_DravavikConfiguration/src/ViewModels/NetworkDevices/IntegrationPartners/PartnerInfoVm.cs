using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners
{
    /// <summary>
    /// Base of the bindable connection details of an integration partner.
    /// </summary>
    internal abstract class PartnerInfoVm : LocaleVm
    {
    }

    /// <summary>
    /// Bindable connection details for a thermal-camera partner. A new entry starts on port 11001
    /// and EventPort starts at zero until it is set.
    /// </summary>
    internal class ThermalPartnerInfoVm : PartnerInfoVm
    {
        private string _name;
        private string _ip;
        private int _port = 11001;
        private string _username;
        private string _password = "admin";
        private int _eventPort;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Ip
        {
            get => _ip;
            set => SetProperty(ref _ip, value);
        }

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public int EventPort
        {
            get => _eventPort;
            set => SetProperty(ref _eventPort, value);
        }
    }

    /// <summary>
    /// Bindable connection details for an access-control partner. A new entry starts on port 11001
    /// with IsSecured set.
    /// </summary>
    internal class VaxPartnerInfoVm : PartnerInfoVm
    {
        private string _name;
        private string _address;
        private int _port = 11001;
        private bool _isSecured = true;
        private string _username;
        private string _password;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public bool IsSecured
        {
            get => _isSecured;
            set => SetProperty(ref _isSecured, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }
    }
}

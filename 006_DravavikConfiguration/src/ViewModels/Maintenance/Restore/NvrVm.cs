/*
 * Holds the connection details for one NVR. LoadModel copies the name, host, id and port from an
 * Nvr, or uses defaults when the Nvr is null, clears the credentials, builds the display name and
 * then records a change-tracking baseline. The IpAddress, UserName and Password setters each
 * revalidate the form. A single error is flagged when the IP is invalid or either credential is
 * blank.
 */
using System;
using System.Net;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Maintenance.Restore
{
    public class NvrVm : ChangeNotifier
    {
        private string _displayName;
        private string _ipAddress;
        private string _name;
        private string _userName;
        private string _password;
        /// <summary>
        /// Port 80 is the initial value and also the fallback LoadModel uses when no Nvr is given.
        /// </summary>
        private int _port = 80;

        #region Constructors

        public NvrVm()
        {
            TrackErrors = true;
        }
        #endregion



        public Nvr Nvr { get; set; }
        public void LoadModel(Nvr nvr)
        {
            Nvr = nvr;

            // A null Nvr resets the fields to empty values, an empty Guid and port 80, rather than
            // leaving the previous values in place.
            if (nvr == null)
            {
                Name = string.Empty;
                IpAddress = string.Empty;
                Id = Guid.Empty;
                Port = 80;

            }
            else
            {
                Name = nvr.Name;
                IpAddress = nvr.EndPoint.Host;
                Id = nvr.Id;
                Port = nvr.EndPoint.Port;
            }
            
            UserName = string.Empty;
            Password = string.Empty;
            // The display name is the host followed by a space and the name. With a null Nvr it is
            // just a single space.
            DisplayName = IpAddress + " " + Name;

            RegisterProp();
        }

        /// <summary>
        /// This runs after the loaded values are assigned, so the baselines are the loaded values.
        /// Name and DisplayName are not tracked.
        /// </summary>
        private void RegisterProp()
        {
            var ipaddress = IpAddress;
            RegisterProp(nameof(IpAddress), () => ipaddress != IpAddress);

            var port = Port;
            RegisterProp(nameof(Port), () => port != Port);

            var username = UserName;
            RegisterProp(nameof(UserName), () => username != UserName);

            var pwd = Password;
            RegisterProp(nameof(Password), () => pwd != Password);
        }

        public Guid? Id { get; set; }

        #region Properties

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        public string IpAddress
        {
            get => _ipAddress;
            set 
            {
                SetProperty(ref _ipAddress, value);
                ValidateErrors(); 
            }
        }

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public string UserName
        {
            get => _userName;
            set
            { 
                SetProperty(ref _userName, value);
                ValidateErrors();
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                ValidateErrors();
            }
        }
        #endregion

        /// <summary>
        /// Because credentials are cleared on load, the error is set right after every LoadModel
        /// until the user enters both a user name and a password.
        /// </summary>
        private void ValidateErrors()
        {
            SetError(IpAddress == null || !IpAddress.IsValidIpAddress()
                || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password), false);
        }
    }
}

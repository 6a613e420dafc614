/*
 * Turns the connection details entered for an integration partner into the PartnerModel that
 * creates it, with one bindable subclass per partner kind. Each subclass keeps its fields behind
 * change-notifying properties and fixes its own partner type name and ids. Its GetPartner copies
 * the fields into its own model type and packs the credentials with Basic.
 */
using System;
using System.Text;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners
{
    /// <summary>
    /// Base of the bindable connection details of an integration partner.
    /// </summary>
    internal abstract class PartnerInfoVm : LocaleVm
    {
        /// <summary>
        /// The partner type's name, as PartnersItemVm reads it from a saved partner.
        /// </summary>
        public abstract string PartnerType { get; }

        /// <summary>
        /// The model that creates the partner, built as PartnersItemVm.GetPartner builds a saved one's.
        /// </summary>
        public abstract PartnerModel GetPartner();

        /// <summary>
        /// Builds an HTTP Basic authorization value from the UTF-8 bytes of user:password; for user
        /// a and password b, the text a:b encodes to YTpi, giving Basic YTpi. A null name or
        /// password joins as empty text. This value, not the raw password, is what lands in
        /// Credentials.Password.
        /// </summary>
        protected static string Basic(string username, string password) =>
            "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
    }

    /// <summary>
    /// Details of a thermal radar partner; the port starts at 11001 and the event port at 0 until
    /// they are set.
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

        public override string PartnerType => "Thermal Radar";

        /// <summary>
        /// EventPort goes to ExternalEventListenerPort, and the partner and type ids are fixed, so
        /// every model built here carries the same ids.
        /// </summary>
        public override PartnerModel GetPartner() => new ThermalPartnerModel
        {
            Credentials = new Credentials { Username = Username, Password = Basic(Username, Password) },
            EndPoint = new EndPoint { Host = Ip, Port = Port },
            ExternalEventListenerPort = EventPort,
            Name = Name,
            PartnerId = "00000000-0000-0000-0000-000000000001",
            PartnerTypeId = "00000000-0000-0000-0000-000000000001"
        };
    }

    /// <summary>
    /// Details of an access control partner; the port starts at 11001, and secured connections
    /// start switched on.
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

        public override string PartnerType => "Access Control";

        /// <summary>
        /// IsSecured goes to EndPoint.Secured. There is no event listener port, and the fixed ids
        /// differ from the thermal partner's.
        /// </summary>
        public override PartnerModel GetPartner() => new VaxPartnerModel
        {
            Credentials = new Credentials { Username = Username, Password = Basic(Username, Password) },
            EndPoint = new EndPoint { Host = Address, Port = Port, Secured = IsSecured },
            Name = Name,
            PartnerId = "00000000-0000-0000-0000-000000000004",
            PartnerTypeId = "00000000-0000-0000-0000-000000000003"
        };
    }
}

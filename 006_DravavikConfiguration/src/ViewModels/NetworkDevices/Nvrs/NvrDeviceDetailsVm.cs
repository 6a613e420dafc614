/*
 * Holds the editable connection details of one NVR and turns them into an AddDiscoveredNvrModel
 * for adding it. Of the members declared here, only Secured raises change notification.
 * SelectIpAddressDialogVm sets it, so a bound view sees that choice.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.NVR;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{

    public class NvrDeviceDetailsVm : BindableBase
    {
        public DeviceType DeviceType
        {
            get; set;
        }
        public string Host { get; set; }
        public int Port { get; set; }
        public string DisplayText
        {
            get; set;
        }

        private bool secured;
        public bool Secured { get { return this.secured; } set { SetProperty(ref this.secured, value); } }
        public string Name { get; set; }
        public string Uuid { get; set; }

        /// <summary>
        /// Builds the add request with exactly one endpoint, taken from Host, Port and Secured.
        /// Credentials and DiscoveryUuid are always null, so nothing is carried from discovery
        /// beyond the endpoint.
        /// </summary>
        public AddDiscoveredNvrModel GetModel()
        {
            return new AddDiscoveredNvrModel()
            {
                Credentials = null,
                DiscoveryUuid = null,
                EndPoints = new EndPoints[]
                {
                    new EndPoints()
                    {
                        Host=this.Host,
                        Port=this.Port,
                        Secured=this.Secured
                    }
                }
            };
        }

        public DelegateCommand<NvrDeviceDetailsVm> SelectIpAddressDialogCommand { get; set; }

        /// <summary>
        /// This is a field rather than a property, so it raises no change notification when it is
        /// replaced.
        /// </summary>
        public List<string> IPAddress = new List<string>();
    }
}

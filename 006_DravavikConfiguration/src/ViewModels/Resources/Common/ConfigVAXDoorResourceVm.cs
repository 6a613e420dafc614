/*
 * Gives the VAX door resource view model the IConfigResource shape the configuration views use,
 * with settable MetaInfo and ShowCustomHeader on top of VAXDoorResourceVm.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Common
{
    public class ConfigVAXDoorResourceVm : VAXDoorResourceVm, IConfigResource
    {
        public object MetaInfo { get; set; }
        public bool ShowCustomHeader { get; set; }
        public ConfigVAXDoorResourceVm()
        {
        }

        /// <summary>
        /// Setting the model through the interface writes the inherited ResourceModel, the same
        /// value VAXDoorResourceVm reads.
        /// </summary>
        ResourceModel IConfigResource.ResourceModel
        {
            get => ResourceModel;
            set
            {
                ResourceModel = value;
            }
        }

        public IChangeNotifier ChangeNotifier { get; }
    }
}

/*
 * Lets the configuration layer treat an LPR resource view model as an IConfigResource, adding a
 * MetaInfo object and a ShowCustomHeader flag to LPRResourceVm.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Common
{
    public class ConfigLPRResourceVm : LPRResourceVm, IConfigResource
    {
        public object MetaInfo { get; set; }

        public bool ShowCustomHeader { get; set; }

        public ConfigLPRResourceVm()
        {

        }

        /// <summary>
        /// This is an explicit implementation, so it is visible only through IConfigResource; reads
        /// and writes pass to the inherited ResourceModel.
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

/*
 * Wraps VaxActionPlanResourceVm as an IConfigResource for configuration screens, adding a settable
 * MetaInfo object and a ShowCustomHeader flag.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Common
{
    public class ConfigVAXActionPlanResourceVm : VaxActionPlanResourceVm, IConfigResource
    {
        public object MetaInfo { get; set; }
        public bool ShowCustomHeader { get; set; }
        public ConfigVAXActionPlanResourceVm()
        {
        }

        /// <summary>
        /// This explicit interface member's getter and setter both defer to the ResourceModel
        /// inherited from VaxActionPlanResourceVm, so no second copy of the model is kept here.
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

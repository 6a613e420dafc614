/*
 * Adapts the shared digital resource view model to the configuration resource contract. The
 * interface's ResourceModel is implemented explicitly and reads and writes the base class's
 * ResourceModel, so both views of the object share one value.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

using IConfigResource = Dravavik.Common.UI.Contracts.IConfigResource;

namespace Dravavik.Configuration.ViewModels.Common
{
    public class ConfigDigitalResourceVm : DigitalResourceVm, IConfigResource
    {
        public object MetaInfo { get; set; }

        public bool ShowCustomHeader { get; set; }

        global::Dravavik.Common.Models.ResourceModel IConfigResource.ResourceModel
        {
            get => base.ResourceModel;
            set => base.ResourceModel = value;
        }
        public IChangeNotifier ChangeNotifier { get; }
    }
}

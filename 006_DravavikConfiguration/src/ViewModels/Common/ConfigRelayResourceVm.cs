/*
 * Adapts a relay resource view model to the configuration resource contract. It does this by
 * adding header, metadata and notifier members and by exposing the inherited resource model
 * through that contract.
 */
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.ViewModels.Common
{
    public class ConfigRelayResourceVm : RelayResourceVm, IConfigResource
    {
        #region IConfigResource Implementation

        public object MetaInfo { get; set; }
        public bool ShowCustomHeader { get; set; }
        public IChangeNotifier ChangeNotifier { get; }

        #endregion

        #region ctor

        public ConfigRelayResourceVm()
        {
        }
        #endregion

        #region Abstract Method implementation

        /// <summary>
        /// Explicit implementation forwards to the base property, so both views read and write one
        /// stored model.
        /// </summary>
        ResourceModel IConfigResource.ResourceModel { get => base.ResourceModel; set => base.ResourceModel = value; }
        #endregion

    }
}

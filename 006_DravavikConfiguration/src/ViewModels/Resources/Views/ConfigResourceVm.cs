/*
 * Two configuration-side resource view models: a tree container that wraps a list of ResourceVm,
 * and a view resource that carries item commands. Both implement IConfigResource by routing its
 * ResourceModel explicitly to the base class property. MetaInfo and ShowCustomHeader are plain
 * settable state.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

using Prism.Commands;

using System.Collections.Generic;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    internal class ConfigTreeResourceContainerVm : MonitoringResourceContainerVm, IConfigResource
    {
        public bool ShowCustomHeader { get; set; }

        public ConfigTreeResourceContainerVm(IList<ResourceVm> resources) : base(resources)
        {
            Resources = resources;
        }
        #region IConfig

        public object MetaInfo { get; set; }
        public IChangeNotifier ChangeNotifier { get; }

        /// <summary>
        /// Code holding the object as IConfigResource reads and writes the same ResourceModel as
        /// the base class; no separate copy exists.
        /// </summary>
        ResourceModel IConfigResource.ResourceModel
        {
            get => base.ResourceModel;
            set => base.ResourceModel = value;
        }
        #endregion
    }

    public class ConfigViewResourceVm : ViewResourceVm, IConfigResource
    {
        public object MetaInfo { get; set; }
        public IChangeNotifier ChangeNotifier { get; }
        public bool ShowCustomHeader { get; set; }
        /// <summary>
        /// Each of the three commands receives the item itself as its parameter. They are settable,
        /// so the owner wires them up after creation.
        /// </summary>
        public DelegateCommand<ConfigViewResourceVm> RemoveItemCommand { get; set; }
        public DelegateCommand<ConfigViewResourceVm> SelectItemCommand { get; set; }
        public DelegateCommand<ConfigViewResourceVm> MultiSelectCommand { get; set; }

        /// <summary>
        /// The resource's Visible flag, which the multi-selection shows and sets.
        /// </summary>
        public bool IsVisible => ResourceModel?.Visible ?? false;

        ResourceModel IConfigResource.ResourceModel
        {
            get => base.ResourceModel;
            set => base.ResourceModel = value;
        }
    }
}

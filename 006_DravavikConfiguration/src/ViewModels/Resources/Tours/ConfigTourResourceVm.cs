/*
 * Adds configuration-side members to the tour resource view model: header and metadata flags, a
 * change notifier, three commands that each take the item itself as their parameter, and a
 * visibility flag read from the resource model.
 */
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using System;

namespace Dravavik.Configuration.ViewModels.Resources.Tours
{
    public class ConfigTourResourceVm : TourResourceVm, Dravavik.Common.UI.Contracts.IConfigResource, Dravavik.Common.Contracts.IMonitoringResource, IDisposable, Dravavik.Common.Contracts.IVmdcResource
    {
        public bool ShowCustomHeader { get; set; }

        public object MetaInfo { get; set; }

        /// <summary>
        /// Explicit implementation that forwards to the base class's ResourceModel, so code using
        /// the config contract reads and writes the same model as the base view model.
        /// </summary>
        Dravavik.Common.Models.ResourceModel Dravavik.Common.UI.Contracts.IConfigResource.ResourceModel { get => base.ResourceModel; set => base.ResourceModel = value; }

        public Dravavik.Common.Contracts.IChangeNotifier ChangeNotifier { get; }

        public DelegateCommand<ConfigTourResourceVm> RemoveItemCommand { get; set; }

        public DelegateCommand<ConfigTourResourceVm> SelectItemCommand { get; set; }

        public DelegateCommand<ConfigTourResourceVm> MultiSelectCommand { get; set; }

        /// <summary>
        /// The resource's Visible flag, which the multi-selection shows and sets.
        /// </summary>
        public bool IsVisible => ResourceModel?.Visible ?? false;
    }
}

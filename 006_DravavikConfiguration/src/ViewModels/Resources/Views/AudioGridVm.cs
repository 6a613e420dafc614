/*
 * Fills a grid of containers with audio tiles and empties them again, on top of GridVm. Tiles
 * arrive three ways: a dropped DraggableResource through AddAudioCommand, the not-yet-placed
 * resources of a MonitoringResourceContainerVm, or the ordered items of a saved view. Every
 * container made through GetResourceContainerVm carries the remove command, the swap rule and the
 * audio type tag. While BlockResourceMove is set, both commands refuse to add or remove tiles.
 */
using System;
using System.Linq;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    public class AudioGridVm : GridVm
    {
        /// <summary>
        /// Only this constructor turns TrackErrors on; the one taking services leaves it as the
        /// base sets it.
        /// </summary>
        public AudioGridVm() : base()
        {
            TrackErrors = true;
        }
       

        public AudioGridVm(IResourceService resourceService, ISystemLogger logger) : base(resourceService, logger)
        {
        }

        #region Commands

        private DelegateCommand<DraggableResource> _addAudioCommand;
        public DelegateCommand<DraggableResource> AddAudioCommand => _addAudioCommand ?? (_addAudioCommand = new DelegateCommand<DraggableResource>(AddResource, CanExecuteAddAudioCommand));
        /// <summary>
        /// The cast uses as, so a tile that is not a ConfigAudioResourceVm reaches
        /// ExecuteAddAudioCommand as null; CanExecuteAddAudioCommand rejects such tiles when the
        /// command is bound.
        /// </summary>
        public void AddResource(DraggableResource resourceVm)
        {
            ExecuteAddAudioCommand(resourceVm.MonitoringResource as ConfigAudioResourceVm);
            RaisePropertyChanged(string.Empty);
        }

        private void ExecuteAddAudioCommand(ConfigAudioResourceVm audioResourceVm)
        {
           ProcessResource(audioResourceVm);
        }

        private bool CanExecuteAddAudioCommand(DraggableResource parameter)
        {
            // A drag from the tree carries only the model: its config tile is built first, as the
            // type test below reads MonitoringResource.
            parameter.MonitoringResource ??= ResourceFactory.GetResourceVm(parameter.ResourceModel);

            return !BlockResourceMove && parameter.MonitoringResource is ConfigAudioResourceVm;
        }


        private DelegateCommand<ConfigAudioResourceVm> _removeAudioCommand;
        public DelegateCommand<ConfigAudioResourceVm> RemoveAudioCommand => _removeAudioCommand ?? (_removeAudioCommand = new DelegateCommand<ConfigAudioResourceVm>(ExecuteRemoveAudioCommand, CanExecuteRemoveAudioCommand));

        /// <summary>
        /// BlockResourceMove is checked again because Execute can run without CanExecute being
        /// asked first.
        /// </summary>
        private void ExecuteRemoveAudioCommand(ConfigAudioResourceVm parameter)
        {
            if (BlockResourceMove)
                return;

            // Containers are matched to the tile by reference; a tile that sits in no container
            // makes this a no-op.
            var model = ResourceContainerVmCollection.FirstOrDefault(v => v.ResourceVm == parameter);
            model?.DisposeResource();
        }

        private bool CanExecuteRemoveAudioCommand(ConfigAudioResourceVm parameter)
        {
            return !BlockResourceMove;
        }

        #endregion

        #region BaseImplementation

        /// <summary>
        /// Each container built for this grid gets the same remove command, swap rule, tag and
        /// placeholder text.
        /// </summary>
        protected override ResourceContainerVm GetResourceContainerVm()
        {
            var containerVm = base.GetResourceContainerVm();
            containerVm.RemoveCommand = RemoveAudioCommand;
            containerVm.CanSwap = WhenBothAreAudio;
            containerVm.Tag = typeof(ConfigAudioResourceVm);
            containerVm.EmptyPlaceholderText = "Drag and drop your mic here";
            return containerVm;
        }

        private static bool WhenBothAreAudio(ResourceContainerVm player1, ResourceContainerVm player2)
        {
            // The tags are compared by reference. Every container made here is tagged with
            // typeof(ConfigAudioResourceVm), so swaps between them pass, while a container with a
            // null Tag never swaps.
            return player1.Tag != null && player2.Tag != null && player1.Tag == player2.Tag;
        }

        public void ProcessResourceVm(MonitoringResourceContainerVm mrvm)
        {
            // Resources whose model Id already sits in a container are skipped, so the same
            // resource is never placed twice.
            var resources = mrvm.Resources.Where(v => !ResourceContainerVmCollection.Any(r => (r.ResourceVm as ResourceVm)?.ResourceModel?.Id == v.ResourceModel.Id)).ToList();
            var remainingCount = ResourceContainerVmCollection.Count(v => v.ResourceVm == null);
            // At most as many tiles are added as there are empty containers: with 3 new resources
            // and 2 empty slots, only the first 2 are added, in list order.
            for (int i = 0; i < remainingCount && i < resources.Count; i++)
            {
                var resourceVm = resources[i];
                ExecuteAddAudioCommand(ResourceFactory.GetResourceVm(resourceVm.ResourceModel) as ConfigAudioResourceVm);
            }
        }

        /// <summary>
        /// Rebuilds the grid from a saved view: clears the old tiles and change state first, so the
        /// loaded layout starts unchanged.
        /// </summary>
        protected override void ProcessViewResource(ConfigViewResourceVm vrm)
        {
            ClearResources();
            ResetChangeStatus();

            var viewItems = vrm.ResourceModel.ViewItems;
            if (viewItems != null)
            {
                viewItems.ToList().ForEach(v =>
                {
                    var model = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == v.ResourceId);
                    // Items with unknown ids, without an audio tile or without an Order (the video
                    // grid's, a mic on a video cell included) are left out of this grid.
                    if (model is null || v.Order is null || ResourceHelper.GetResourceVmType(model) != typeof(AudioResourceVm))
                        return;

                    var resourceVm = ResourceFactory.GetResourceVm(model) as IConfigResource;
                    if (resourceVm is null)
                        return;

                    resourceVm.ShowCustomHeader = true;
                    var containerVm = GetNextAvailableContainer(v.Order.ToString());
                    containerVm.LoadModel(resourceVm as ResourceVm);
                });
            }
          
            // LoadModel runs on every container, including those whose ResourceVm is null.
            ResourceContainerVmCollection.ForEach(v => v.LoadModel(v.ResourceVm as ResourceVm));

            RegisterProp();
            RaisePropertyChanged(string.Empty);
        }

        protected ResourceContainerVm GetNextAvailableContainer(string orderText)
        {
            // Order is 1-based text: "3" maps to index 2, and "0" or a negative value is clamped
            // to index 0. int.Parse throws on text that is not a number.
            var order = int.Parse(orderText) - 1;
            if (order < 0)
                order = 0;

            var model = this[order];

            // A tile already in that cell is disposed first, so a later item with the same Order
            // replaces an earlier one.
            model?.DisposeResource();

            if (model != null)
                model.LayoutCellNum = order + 1;

            return model;
        }

        public override void ResetChangeStatus()
        {
            // The base state is reset first, then each container's own change state.
            base.ResetChangeStatus();
            ResourceContainerVmCollection.ForEach(v => v.ResetChangeStatus());
        }     

        #endregion
    }
}

/*
 * Manages a grid of audio tiles: resources arrive by drag and drop, by PLC start/stop and clear
 * commands, from saved view definitions and from containers of several resources, and each ends up
 * in a tile through AddResource. The add command's CanExecute decides which dropped items are
 * accepted, and that check also builds the dropped resource. Tile contents are saved through
 * GetState as 1-based tile numbers and restored by LoadState, which pauses state saving while it
 * runs. Every tile the base class creates is adjusted in GetResourceContainerVm so that it can
 * only swap with another audio tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Persistence;
using Dravavik.Monitoring.Services;

namespace Dravavik.Monitoring.ViewModels;

public class AudioGridVm : GridVm, IPersistenceAware<AudioGridVmState>
{
    private DelegateCommand<DraggableResource> _addAudioCommand;
    private DelegateCommand<AudioResourceVm> _removeAudioCommand;

    public AudioGridVm()
    {
        
    }

    public AudioGridVm(IResourceService resourceService) : base(resourceService)
    {
        
    }

    /// <summary>
    /// Both commands are created on first access and then reused.
    /// </summary>
    public DelegateCommand<DraggableResource> AddAudioCommand => _addAudioCommand ??= new DelegateCommand<DraggableResource>(AddResource, CanExecuteAddAudioCommand);

    public DelegateCommand<AudioResourceVm> RemoveAudioCommand => _removeAudioCommand ??= new DelegateCommand<AudioResourceVm>(ExecuteRemoveAudioCommand, CanExecuteRemoveAudioCommand);

    public void AddResource(DraggableResource resourceVm)
    {
        // Passes null on when the dropped item is not an AudioResourceVm.
        ExecuteAddAudioCommand(resourceVm.MonitoringResource as AudioResourceVm);
    }

    public AudioGridVmState GetState()
    {
        // A state is built only when ContainerId has no value and at least one tile holds a
        // resource; otherwise null is returned.
        if (!(ContainerId.HasValue
              || ResourceContainerVmCollection.All(v => v.ResourceVm == null)))
        {
            var vmState = new AudioGridVmState { HasContainer = ContainerId.HasValue };
            var resourceStates = new List<ResourceState>();
            for (var i = 0; i < ResourceContainerVmCollection.Count; i++)
            {
                var resourceVm = ResourceContainerVmCollection[i];
                var state = resourceVm.GetState();
                if (state != null)
                {
                    // Tile numbers are 1-based and keep the tile's position even when earlier
                    // tiles are skipped, so index 2 is stored as tile 3.
                    state.TileNumber = i + 1;
                    resourceStates.Add(state);
                }
            }

            vmState.ResourceStates = resourceStates;
            return vmState;
        }

        return null;
    }

    public override void HandlePlcCommand(BaseCommand command)
    {
        base.HandlePlcCommand(command);

        // The base handling runs first, and then a ClearMonitorCommand also closes every player.
        if (command is ClearMonitorCommand)
        {
            CloseAllPlayers();
        }
    }

    public void LoadState(AudioGridVmState state)
    {
        // Saving stays paused until every tile is filled, so the partly restored grid is not
        // saved.
        RunContext.PauseStateSave = true;
        // Each saved state is paired with the model of the same Id, and states whose model is no
        // longer in the resource service are dropped.
        foreach (var temp in
                 (from o in
                         (from vm in (from rs in state.ResourceStates
                                 select (rs,
                                     _resourceService.ResourceStreamModels.FirstOrDefault(
                                         vv => vv.Id == rs.Id))).ToList()
                             where vm.Item2 != null
                             select vm)
                     select (item1: o.rs, item2: (ResourceVm)o.Item2.GetResourceVm())).ToList())
        {
            // TileNumber is 1-based, so tile 1 maps to index 0.
            var containerVm = this[temp.item1.TileNumber - 1];
            if (!containerVm.IsVmdcResource)
                temp.item2?.Activate();
            temp.item2.IsVmdcResource = containerVm.IsVmdcResource;

            containerVm.ResourceVm = temp.item2;
            containerVm.LoadState(temp.item1);
        }

        RunContext.PauseStateSave = false;
    }

    public void ProcessResourceVm(MonitoringResourceContainerVm mrvm)
    {
        // Collects the incoming resources whose model Id is not yet shown in any tile, and adds
        // only as many as there are empty tiles: with 2 empty tiles and 5 new resources, the first
        // 2 are added.
        var difference = mrvm.Resources.Where(v => ResourceContainerVmCollection.Any(r => (r.ResourceVm as ResourceVm)?.ResourceModel?.Id == v.ResourceModel.Id) == false).ToList();
        var nullResourceContainerVmCount = ResourceContainerVmCollection.Count(v => v.ResourceVm == null);
        for (var i = 0; i < nullResourceContainerVmCount && i < difference.Count; i++)
        {
            var v = difference[i];
            ExecuteAddAudioCommand(v.ResourceModel.GetResourceVm() as AudioResourceVm);
        }
    }

    protected override ResourceContainerVm GetResourceContainerVm()
    {
        var vm = base.GetResourceContainerVm();
        vm.RemoveCommand = RemoveAudioCommand;
        // Every tile of this grid gets the same Tag, so swaps are allowed only between tiles that
        // carry the AudioResourceVm type.
        vm.CanSwap = WhenBothAreAudio;
        vm.Tag = typeof(AudioResourceVm);
        vm.EmptyPlaceholderText = "Drag and drop your mic here";
        return vm;
    }

    protected override void HandleStartStopCamera(StartStopCameraCommand c)
    {
        var resourceModel = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == c.ResourceId);
        // Only audio resources are handled, and the request is ignored when every tile is already
        // filled.
        if (resourceModel != null && resourceModel.ResourceType == ResourceType.Audio)
        {
            if (ResourceContainerVmCollection.TrueForAll(v => v.ResourceVm != null))
            {
                return;
            }

            var audioResourceVm = resourceModel.GetResourceVm() as AudioResourceVm;
            ExecuteAddAudioCommand(audioResourceVm);
        }
    }

    protected override void ProcessViewResource(ViewResourceVm vrm)
    {
        // Existing players are closed before the view's audio items are placed.
        CloseAllPlayers();
        var viewItems = ((ResourceVm)vrm).ResourceModel.ViewItems;
        if (viewItems is null)
        {
            return;
        }

        viewItems.ToList().ForEach(v =>
        {
            var resourceModel = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == v.ResourceId);
            if (resourceModel != null && resourceModel.ResourceType == ResourceType.Audio)
            {
                var audioResourceVm = resourceModel.GetResourceVm() as AudioResourceVm;
                var index = v.Order;
                // Order is 1-based, so Order 3 becomes index 2; a missing Order or an Order of 0
                // or less passes null, which leaves placement to AddResource.
                var index2 = index is null or <= 0 ? null : index - 1;
                AddResource(audioResourceVm, index2);
            }
        });
    }

    private bool CanExecuteAddAudioCommand(DraggableResource parameter)
    {
        // A Guid in MetaInfo targets a specific grid, and a drop whose Guid text does not match
        // this grid's Tag is refused.
        if (parameter.MetaInfo is Guid guid && !Equals(guid.ToString(), Tag))
        {
            return false;
        }
        // The dropped resource is built here, before MonitoringResource is read below.
        parameter.ConstructDroppedResource();

        if (!BlockResourceMove)
        {
            if (parameter.MonitoringResource is AudioResourceVm { IsVmdcResource: false })
            {
                return true;
            }

            // A container of resources is accepted only when it holds at least one audio resource
            // and MetaInfo reads "Preview", in any letter case.
            if (parameter.MonitoringResource is MonitoringResourceContainerVm monitoringResourceVm && monitoringResourceVm.Resources.Any(v => v is AudioResourceVm))
            {
                return "Preview".EqualsIgnoreCase(parameter.MetaInfo?.ToString());
            }

            return false;
        }

        return false;
    }

    private bool CanExecuteRemoveAudioCommand(AudioResourceVm parameter)
    {
        return true;
    }

    private void ExecuteAddAudioCommand(AudioResourceVm audioResourceVm)
    {
        AddResource(audioResourceVm, null);
    }

    private void ExecuteRemoveAudioCommand(AudioResourceVm parameter)
    {
        // Disposes the tile that holds this resource, and does nothing when no tile holds it.
        var audioResourceContainerVm = ResourceContainerVmCollection.FirstOrDefault(v => v.ResourceVm == parameter);
        audioResourceContainerVm?.DisposeResource();
    }

    private bool ValidateCellVisibility(int index)
    {
        // True only when the index is within the collection and that tile holds a resource.
        return ResourceContainerVmCollection.Count > index && ResourceContainerVmCollection[index].ResourceVm != null;
    }

    private bool WhenBothAreAudio(ResourceContainerVm player1, ResourceContainerVm player2) =>
        player1.Tag != null && player2.Tag != null && player1.Tag == player2.Tag;
}

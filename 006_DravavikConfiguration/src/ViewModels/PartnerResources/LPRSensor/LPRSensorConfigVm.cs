/*
 * Partner-resource section for LPR sensors that adds a second editor beside the base's name and
 * flags: a ResourceTreeVm of related video channels. LoadSelected refills the tree after the base
 * values are shown, and SaveSettings writes it only after the base save succeeded.
 */
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.PartnerResources.LPRSensor;

/// <summary>
/// The LPR sensors of the partners, with the video channels each one is related to
/// (IPartnerResourcesService.GetRelatedResources / ChangeRelatedResources).
/// </summary>
internal class LPRSensorConfigVm : PartnerResourceConfigBaseVm
{
    public LPRSensorConfigVm(IPartnerResourcesService partnerResourcesService, PartnerResourceTreeVm partnerResourceTreeVm, ResourceTreeVm resourceTreeVm)
        : base(partnerResourcesService, partnerResourceTreeVm, ResourceType.LPRSensorResource)
    {
        DisplayName = "LPR Sensor";
        IconKey = ConfigIconKeys.LPRSensor;
        Order = 1;
        ResourceTreeVm = resourceTreeVm;
        RegisterObject(ResourceTreeVm, false);
    }

    /// <summary>
    /// The related video channels of the selected sensor.
    /// </summary>
    public ResourceTreeVm ResourceTreeVm { get; }

    public override bool CanHandle(object context)
    {
        return context is ConfigTypeEnum.LPRSensorResource;
    }

    protected override async Task LoadSelected()
    {
        await base.LoadSelected();
        // With nothing selected the tree is loaded with no ids, so every channel shows unticked.
        ResourceTreeVm.Load(SelectedResource == null ? [] : await _partnerResourcesService.GetRelatedResources(SelectedResource.Id));
    }

    protected override async Task<bool> SaveSettings(ResourceModel resource)
    {
        // An untouched tree counts as saved, so the base still resets the change status. After a
        // successful write the tree is reloaded with the ticked ids as its new baseline, which
        // clears its own dirty state.
        if (!ResourceTreeVm.IsDirty) return true;
        var saved = await _partnerResourcesService.ChangeRelatedResources(resource.Id, ResourceTreeVm.GetSelectedIds());
        if (saved)
        {
            ResourceTreeVm.Load(ResourceTreeVm.GetSelectedIds());
        }
        return saved;
    }
}

/*
 * Partner-resource section for VAX door and action-plan resources together. The base handles
 * editing and saving; this class swaps in the VAX access-control license and adds a command that
 * runs the selected action plan, sending the resource id, its DeviceId and the plan id.
 */
using System;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.PartnerResources.VaxResources;

/// <summary>
/// The doors and action plans of the VAX access-control partners; a selected action plan can be
/// run (IPartnerResourcesService.ExecuteActionPlan).
/// </summary>
internal class VaxResourcesConfigVm : PartnerResourceConfigBaseVm
{
    private ICommand _executeActionPlanCommand;

    public VaxResourcesConfigVm(IPartnerResourcesService partnerResourcesService, PartnerResourceTreeVm partnerResourceTreeVm)
        : base(partnerResourcesService, partnerResourceTreeVm, ResourceType.VAXDoorResource, ResourceType.VAXActionPlanResource)
    {
        DisplayName = "VAX Resources";
        IconKey = ConfigIconKeys.VaxResource;
        Order = 3;
    }

    /// <summary>
    /// Replaces the partner-integration license the base's subscription reads.
    /// </summary>
    protected override bool IsLicenseAllowed => _authZService.LicAllowVAXAccessControl;

    public ICommand ExecuteActionPlanCommand => _executeActionPlanCommand ??= new DelegateCommand(ExecuteActionPlan);

    public override bool CanHandle(object context)
    {
        // Either navigation context opens this one section, which loads both resource types.
        return context is ConfigTypeEnum.VAXDoorResource or ConfigTypeEnum.VAXActionPlanResource;
    }

    /// <summary>
    /// Runs the selected action plan through the partner (device) that reports it.
    /// </summary>
    private async void ExecuteActionPlan()
    {
        var resource = SelectedResource;
        // Nothing is sent unless the selection carries a VaxActionPlan; the run is logged only
        // when the call completes.
        if (resource?.VaxActionPlan == null) return;
        try
        {
            await _partnerResourcesService.ExecuteActionPlan(resource.Id.ToString(), resource.DeviceId.ToString(), new ActionPlan { Id = resource.VaxActionPlan.Id });
            await _auditLogger.Log("ConfigPartnerResources", "Modification", "Execute", resource.Name);
        }
        catch (Exception)
        {
            // ignored
        }
    }
}

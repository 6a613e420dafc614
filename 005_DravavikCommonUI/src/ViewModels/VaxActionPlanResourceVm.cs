/*
 * Runs the resource's VAX action plan through the VAX service when its command fires, and follows
 * an authorization stream to keep AllowConfiguration current until Dispose. The partner id used
 * for the call is looked up from the resource's device id, and nothing is sent without a plan or a
 * partner id.
 */
using Prism.Commands;
using System.Windows.Input;
using Prism.Ioc;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.VAX;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Views;


namespace Dravavik.Common.UI.ViewModels;

public class VaxActionPlanResourceVm : ResourceVm
{
    private IVaxService _vaxService;
    private IDisposable _authZSubscription;

    public ICommand RunVaxActionPlanCommand { get; set; }

    public VaxActionPlanResourceVm()
    {
        _vaxService = ContainerLocator.Container.Resolve<IVaxService>();
        // Held so that Dispose can end the authorization subscription.
        _authZSubscription = GetAuthZStream().Subscribe(ValidateAuthZ);
        RunVaxActionPlanCommand = new DelegateCommand(RunVaxActionPlan);
    }

    private void ValidateAuthZ(bool state)
    {
        AllowConfiguration = _authZService.AllowConfiguration;
    }

    public override void Dispose()
    {
        base.Dispose();
        _authZSubscription.Dispose();        
        IsDisposed = true;
    }

    /// <summary>
    /// The plan id falls back to 0 if it is null; as async void, the command does not wait for the
    /// call to finish.
    /// </summary>
    private async void RunVaxActionPlan()
    {
        if (ResourceModel?.VaxActionPlan != null)
        {
            VAXActionPlanModel instance = new VAXActionPlanModel()
            {
                Id = ResourceModel?.VaxActionPlan?.Id ?? 0,
            };
            // The partner id is resolved by ResourceHelper from the device id; an empty or null
            // result skips the call.
            var vendorId = ResourceHelper.GetVaxPartnerId(ResourceModel.DeviceId.ToString());
            if (!string.IsNullOrEmpty(vendorId))
                await _vaxService.ExecuteVAXActionPlanAsync(vendorId, ResourceModel.Id, instance);
        }
    }
}

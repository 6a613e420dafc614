/*
 * Start-action manager that keeps the base class's full item list and passes every dependency
 * straight through; Create builds it for the "On" event type.
 */
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Contracts;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class OnActionManagerVm : ActionManagerVm
{
    public OnActionManagerVm(IRulesService rulesService, IGenericService genericService,
        IResourceService resourceService, List<ResourceModel> monitorList, List<ExternalPartner> externalPartners, IDialogService dialogService)
        : base(rulesService, genericService, resourceService, monitorList,externalPartners, dialogService)
    {
    }
}

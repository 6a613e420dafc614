/*
 * Supplies the choices for end actions: the base list without the final webhook item, with the
 * live-video entry replaced by its end-action variant. InitActionItem runs from the base
 * constructor, before this class's constructor body. The override can therefore use only fields
 * the base has already set. It must also pick the first item and register each item, as the base
 * version does.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;
using VaxActionPlan = Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems.VaxActionPlan;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class OffActionManagerVm : ActionManagerVm
{
    public OffActionManagerVm(IRulesService rulesService, IGenericService genericService,
        IResourceService resourceService, List<ResourceModel> monitorList, List<ExternalPartner> externalPartners, IDialogService dialogService)
        : base(rulesService, genericService, resourceService, monitorList, externalPartners, dialogService)
    {
    }

    /// <summary>
    /// Runs from the base constructor, after it has set the fields these items are built with.
    /// </summary>
    public override void InitActionItem()
    {
        // One less than the base capacity, since the webhook item is left out.
        ActionItemList = new List<ActionItemBase>(ActionItemCount-1)
        {
            new OffActionDisplayLiveVideo(_rulesService,_genericService, _resourceService,_monitorIdList,_dialogService),
            new DisplayView(_rulesService,_genericService, _resourceService,_monitorIdList,_dialogService),
            new GoToPreset(_rulesService, _resourceService),
            new OperateRelay(_resourceService),
            new RunCameraPtz(_rulesService,_resourceService),
            new RunTourOfViews(_resourceService,_monitorIdList),
            new OpenWebPage(_rulesService,_genericService, _resourceService,_monitorIdList),
            new SendEmail(_dialogService),
            new MobileNotification(_dialogService),
            new Delay(),
            new Aux(_rulesService,_resourceService),
            new VaxActionPlan(_rulesService, _resourceService, _externalPartnerList)
        };
        // Selection happens while the base's _isLoaded is still false, so the base constructor
        // runs the default item's selection hook afterwards.
        SelectedActionItem = ActionItemList.FirstOrDefault();
        ActionItemList.ForEach(v => RegisterObject(v, false));
    }
}

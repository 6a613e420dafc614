using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    /// <summary>
    /// Display Live Video as a rule's end action (OffActionManagerVm lists it first); it edits and
    /// saves the same LiveViewAction.
    /// </summary>
    public class OffActionDisplayLiveVideo : DisplayLiveVideo
    {
        public OffActionDisplayLiveVideo(IRulesService rulesService, IGenericService genericService,
            IResourceService resourceService, List<Item> monitorIdList, IDialogService dialogService)
            : base(rulesService, genericService, resourceService, monitorIdList, dialogService)
        {
        }
    }
}

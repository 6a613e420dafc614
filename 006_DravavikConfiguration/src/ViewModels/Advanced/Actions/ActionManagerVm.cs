/*
 * Keeps one action chosen from a fixed list of action item view models, and moves a saved action
 * into and out of the chosen item. The constructor turns the monitor list into one shared list of
 * choices and builds the items through the overridable InitActionItem. Only after that does it let
 * the default item run its selection hook. The _isLoaded flag keeps that hook quiet while items
 * are built or a saved action is loaded. LoadModel picks the item whose Type matches the action
 * and fills it, GetModel reads back from whichever item is selected, and Reset returns to the
 * loaded action.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;
using VaxActionPlan = Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems.VaxActionPlan;
using Action = Dravavik.Configuration.Models.Action;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public class ActionManagerVm : ChangeNotifier
    {
        /// <summary>
        /// Capacity for the item list built in InitActionItem; the end-action subclass builds one
        /// item fewer.
        /// </summary>
        protected const int ActionItemCount = 13;
        /// <summary>
        /// Monitor choices handed to several items; each of them gets this same list instance,
        /// built once in the constructor.
        /// </summary>
        protected List<Item> _monitorIdList;
        protected readonly IRulesService _rulesService;
        protected readonly IGenericService _genericService;
        protected readonly IResourceService _resourceService;
        protected List<ExternalPartner> _externalPartnerList;
        protected readonly IDialogService _dialogService;
        private ActionItemBase _selectedActionItem;
        private Action _action;
        private bool _isLoaded ;

        public ActionManagerVm(IRulesService rulesService, IGenericService genericService, IResourceService resourceService, List<ResourceModel> monitorList,List<ExternalPartner> externalPartners, IDialogService dialogService)
        {
            _rulesService = rulesService;
            _genericService = genericService;
            _resourceService = resourceService;
            _externalPartnerList= externalPartners;
            _dialogService = dialogService;
            // Only monitors whose IsEnable is false become numbered entries, one per distinct
            // MonitorId, sorted as strings: ids 2, 10 and 2 give "10" then "2". A null monitor
            // list yields an empty list here.
            _monitorIdList = monitorList?.Where(m => !m.IsEnable)
                .Select(v => v.MonitorId)
                .Distinct()
                .Select(v =>new Item() { Name = v.ToString(),Value = v.ToString() })
                .OrderBy(v=>v.Name)
                .ToList() ?? new List<Item>();
            // The two fixed entries go in front after sorting, so the example ends as "Select
            // Monitor", "Alarm Monitor", "10", "2"; the placeholder has a null Value.
            _monitorIdList.Insert(0, new Item() { Name = "Select Monitor" , Value = null });
            // The alarm entry is enabled only when some monitor has IsEnable set, and is disabled
            // when the monitor list is null.
            _monitorIdList.Insert(1, new Item()
            {
                Name = "Alarm Monitor",
                Value = "alarm_monitor",
                IsEnabled = monitorList?.Any(m=>m.IsEnable)==true
            });
            TrackErrors = true;
            InitActionItem();
            // The default item checks itself only now that InitActionItem has registered the items, so it reports
            // to this view model.
            SelectedActionItem?.OnItemSelected();
            // A new action is loaded as it stands; LoadModel clears this while it loads a saved one.
            _isLoaded = true;
        }

        /// <summary>
        /// A new start action for "On", an end action for anything else, offered the resource service's monitors
        /// and partners; the alarms and rules pages add their actions through it.
        /// </summary>
        internal static ActionManagerVm Create(string eventActionType, IRulesService rulesService, IGenericService genericService,
            IResourceService resourceService, IDialogService dialogService)
        {
            // Both lists are null when the resource service or its collections are null; the
            // constructor then keeps only the two fixed monitor entries.
            var monitors = resourceService?.ResourceStreamModels?.Where(v => v.ResourceType == ResourceType.Monitor).ToList();
            var partners = resourceService?.ExternalPartnersList?.ToList();
            // Only the end-action branch sets EventActionType; the start-action manager keeps the
            // property's default.
            return eventActionType == nameof(EventActionType.On)
                ? new OnActionManagerVm(rulesService, genericService, resourceService, monitors, partners, dialogService)
                : new OffActionManagerVm(rulesService, genericService, resourceService, monitors, partners, dialogService) { EventActionType = EventActionType.Off };
        }

        public ActionItemBase SelectedActionItem
        {
            get => _selectedActionItem;
            set
            {
                // The outgoing item is reset before the swap, and this happens even when the same
                // item is assigned again.
                _selectedActionItem?.Reset();
                SetProperty(ref _selectedActionItem, value,OnSelectedItemChanged);
            }
        }

        private void OnSelectedItemChanged()
        {
            // While _isLoaded is false, the newly selected item skips its selection hook, and
            // LoadModel fills it from the saved action instead.
            if (_isLoaded)
            {
                _selectedActionItem?.OnItemSelected();
            }
        }

        public List<ActionItemBase> ActionItemList { get; set; }
        
        public DelegateCommand<ActionManagerVm> DeleteCommand { get; set; }
        public EventActionType EventActionType { get; set; }

        public virtual void InitActionItem()
        {
            ActionItemList = new List<ActionItemBase>(ActionItemCount)
            {
                new DisplayLiveVideo(_rulesService,_genericService, _resourceService,_monitorIdList,_dialogService),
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
                new VaxActionPlan(_rulesService, _resourceService, _externalPartnerList),
                new ValnebexWebhook()
            };
            // Overrides must keep both steps: the first item becomes the default choice, and every
            // item is registered with this view model.
            SelectedActionItem = ActionItemList.FirstOrDefault();
            ActionItemList.ForEach(v => RegisterObject(v, false));
        }

        public void LoadModel(Action action)
        {
            // Cleared first so that the selection change below does not run the new item's
            // selection hook; it is set again at the end.
            _isLoaded = false;
            _action = action;
            // A null action selects the first item. An action whose Type matches no item leaves
            // nothing selected, so the load call below does nothing and GetModel returns null.
            SelectedActionItem = action == null
                ? ActionItemList.FirstOrDefault()
                : ActionItemList.FirstOrDefault(v => v.Type == action.Type);
            SelectedActionItem?.LoadModel(_action);
            RegisterProp();
            _isLoaded = true;
        }

        public ActionModel GetModel()
        {
            // Null when no item is selected, for example after loading an action of an unknown
            // type.
            return SelectedActionItem?.GetModel();
        }

        private void RegisterProp()
        {
            var selected = SelectedActionItem;
            // The lambda compares against the item captured at load time, so it turns true once
            // the user picks a different item and false again if they go back.
            RegisterProp(nameof(SelectedActionItem), () => SelectedActionItem != selected);
        }

        public override void Dispose()
        {
            // Change status is cleared on this view model and on every item before the items are
            // disposed and the list emptied; after this LoadModel would find no item.
            ResetChangeStatus();
            ActionItemList.ForEach(a =>
            {
                a.Dispose();
                a.ResetChangeStatus();
            });
            _action = null;
            ActionItemList.Clear();
            base.Dispose();
        }

        internal void Reset()
        {
            ResetChangeStatus();
            //Reset to current action data.
            if (_action != null && _selectedActionItem?.Type != _action.Type)
            {
                // The user switched to another item, so the loaded action's item is selected again
                // and refilled. Because _isLoaded is true here, the setter resets the current item
                // and the new one runs its selection hook before LoadModel.
                SelectedActionItem = ActionItemList.FirstOrDefault(v => v.Type == _action.Type);
                SelectedActionItem?.LoadModel(_action);
            }
            else
            {
                // With no loaded action, or with the loaded action's item still selected, only
                // that item's own state is reset.
                _selectedActionItem?.Reset();
            }
        }
    }
}

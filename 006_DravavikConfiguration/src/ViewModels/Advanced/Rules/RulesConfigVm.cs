/*
 * Drives the Rules section of the configuration navigation. It keeps a filtered, name-sorted list
 * of rule items and a RuleDetailsVm that edits the one or more items that are selected. Rules come
 * from IRulesService on each Handle call while the section is selected, and added rules live only
 * in the list as drafts with an empty Guid until saved. Item clicks go through
 * ExecuteSelectItemCommand or ExecuteMultiSelectCommand, then HandleSingleSelection and
 * LoadSelection, which pushes the selection into RuleDetailsVm. Deletion waits for the
 * confirmation dialog, and change notifications are applied on the UI thread. Subscriptions live
 * in _disposables until Dispose.
 */
using Prism.Commands;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Common.Extensions;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;


namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    internal class RulesConfigVm : NavigationBaseVm<RuleItemVm>
    {
        /// <summary>
        /// Dialog opened by MaximumLimitReachedCommand; its OK and cancel both run
        /// MaximumLimitReachedOkCommand, which only hides it.
        /// </summary>
        private readonly DialogVm _maximumLimitCommandDialogVm;
        private readonly IRulesService _rulesService;
        private readonly CompositeDisposable _disposables = new();
        private DelegateCommand? _maximumLimitReachedCommand;
        private DelegateCommand? _maximumLimitReachedOkCommand;
        private DelegateCommand<RuleItemVm>? _multiSelectCommand;
        /// <summary>
        /// Last item passed to ExecuteSelectItemCommand. HandleRuleStream uses it to put
        /// SelectedRuleItemVm back after a reload if the two differ.
        /// </summary>
        private RuleItemVm? _selectedRule;
        private RuleItemVm? _selectedRuleItemVm;
        /// <summary>
        /// Target of the pending delete confirmation: one item from the remove command, or null to
        /// delete every selected item.
        /// </summary>
        private INavigationalItem? _selectedRulesToDelete;
        private DelegateCommand<RuleItemVm>? _selectItemCommand;
        public RulesConfigVm(IRulesService rulesService, IResourceService resourceService, IEventService eventService
            , IScheduleService scheduleService, IConfigNotificationService configNotificationService
            , IGenericService genericService, ILicenseService licenseService, IAuthZService authZService, IDialogService dialogService)
        {
            _rulesService = rulesService;
            DisplayName = "Rules";
            IconKey = ConfigIconKeys.Rules;
            SectionCategory = SectionCategory.Advanced;
            Order = 1;
            // The filter keeps rule items whose Name contains FilterText, ignoring case. A null
            // FilterText becomes an empty string, which every name contains, so nothing is hidden.
            ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
            ItemCollectionView.Filter = v =>
            {
                return v is RuleItemVm m && m.Name.Contains(FilterText ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            };
            TrackErrors = true;
            Init();
            _disposables.Add(licenseService.LicenseStream.Where(v => v.HasValue).Subscribe(v =>
            {
                IsLicensed = !v!.Value;
            }));
            _confirmationDialogVm.Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("on_delete_rule")
                ,
                OkContent = "Yes",
                CancelContent = "No"
            };
            var llimitContent = new AlertVm
            {
                Content = _localeService.GetLocaleString("maximum_limit_reached_message"),
                IsCancelVisible = false,
            };

            // Reading MaximumLimitReachedOkCommand here creates the lazy command, so the dialog
            // and the public property share one instance.
            _maximumLimitCommandDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                Content = llimitContent,
                OkCommand = MaximumLimitReachedOkCommand,
                CancelCommand = MaximumLimitReachedOkCommand,
                Header = _localeService.GetLocaleString("maximum_limit_reached"),
                ShowActionButtons = false
            };
            RuleDetailsVm = new RuleDetailsVm(rulesService, scheduleService, eventService, resourceService, genericService, authZService, dialogService);

            // Notifications are moved to the UI thread because HandleRuleStream changes
            // ItemsCollection and the selection.
            _disposables.Add(configNotificationService.RuleInfoStream.ObserveOn(RxApp.MainThreadScheduler).Subscribe(HandleRuleStream));
        }

        /// <summary>
        /// Commands are created on first read and cached, so every rule item receives the same
        /// instance.
        /// </summary>
        public DelegateCommand MaximumLimitReachedCommand => _maximumLimitReachedCommand ?? (_maximumLimitReachedCommand = new DelegateCommand(ExecuteMaxSelCountCommand));

        public DelegateCommand MaximumLimitReachedOkCommand => _maximumLimitReachedOkCommand ?? (_maximumLimitReachedOkCommand = new DelegateCommand(ExecuteMaximumLimitReachedOkCommand));

        public DelegateCommand<RuleItemVm> MultiSelectCommand => _multiSelectCommand ?? (_multiSelectCommand = new DelegateCommand<RuleItemVm>(ExecuteMultiSelectCommand));

        public RuleDetailsVm RuleDetailsVm { get; set; }

        public RuleItemVm? SelectedRuleItemVm
        {
            get => _selectedRuleItemVm;
            set => SetProperty(ref _selectedRuleItemVm, value);
        }

        public DelegateCommand<RuleItemVm> SelectItemCommand => _selectItemCommand ?? (_selectItemCommand = new DelegateCommand<RuleItemVm>(ExecuteSelectItemCommand));

        public override void Dispose()
        {
            _disposables.Dispose();
            RuleDetailsVm.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The list is reloaded only while the section is selected, but the navigation audit entry
        /// is written on every call.
        /// </summary>
        public override async Task Handle(object? metaInfo)
        {
            if (IsSelected)
            {
                ShowSpinner = true;
                await LoadModel();
                // Keeps the previous selection (the reloaded rule with its Id) if there is one,
                // otherwise falls back to the first rule. With an empty list this passes null and
                // clears the details.
                ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault(v => v.Id == SelectedRuleItemVm?.Id) ?? ItemsCollection.FirstOrDefault());
                ShowSpinner = false;
            }

            await _auditLogger.Log("ConfigRules", "Navigation", "Click", "Clicked to: Rules");
        }

        public async Task LoadModel()
        {
            try
            {
                var rules = await _rulesService.GetRules();

                // Items with an empty Guid are dropped because that Id marks a local draft. A null
                // result from the service leaves the list empty after the Clear below.
                var rulemodels = rules?.Where(v => { return (v.Id != Guid.Empty); }).ToList();

                ItemsCollection.Clear();

                if (rulemodels != null && rulemodels.Any())
                {
                    // Each item gets this view model's commands, so its clicks come back here.
                    // Items are sorted by Name before they are added.
                    var r = rulemodels.Select(v =>
                {
                    var m = new RuleItemVm
                    {
                        SelectItemCommand = SelectItemCommand,
                        MultiSelectCommand = MultiSelectCommand,
                        RemoveItemCommand = RemoveItemCommand
                    };
                    m.Load(v);
                    return m;
                }).OrderBy(v => v.Name).ToList();

                    if (r.Any())
                    {
                        ItemsCollection.AddRange(r);
                    }
                }

                // RuleDetailsVm is registered again after every load, including loads that bring
                // no rules.
                RegisterProp();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A selected draft is discarded, and the first remaining item is selected in its place.
        /// Otherwise the details are reloaded from the current selection, dropping unsaved edits.
        /// </summary>
        public override void Reset(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;

            if (SelectedRuleItemVm != null && SelectedRuleItemVm.Id == Guid.Empty)
            {
                ItemsCollection.Remove(SelectedRuleItemVm);
                SelectedRuleItemVm = ItemsCollection.FirstOrDefault();
                ExecuteSelectItemCommand(SelectedRuleItemVm);
            }
            else
            {
                RuleDetailsVm.LoadModel(ItemsCollection.Where(v => v.IsSelected).ToArray());
            }

            RuleDetailsVm.Reset();
            ResetChangeStatus();
            ShowGlobalSpinner = false;
        }

        public override async Task Save(bool suppressSpinner)
        {
            ShowGlobalSpinner = !suppressSpinner;
            // IsDirty is cleared before the save and set again if RuleDetailsVm.Save returns
            // false. Because of ConfigureAwait(false), the lines after the await may run off the
            // UI thread.
            IsDirty = false;
            var r = await Task.Run(RuleDetailsVm.Save).ConfigureAwait(false);
            ShowGlobalSpinner = false;

            if (r)
            {
                ResetChangeStatus();
            }
            else
            {
                IsDirty = true;
            }
        }

        public override void Unload()
        {
            SelectedRuleItemVm = null;
            ShowSpinner = false;
            ResetChangeStatus();
            RuleDetailsVm.Unload();
            base.Unload();
        }

        /// <summary>
        /// Removing is enabled whenever at least one item is selected; the argument is not used.
        /// </summary>
        protected override bool CanExecuteRemoveItemCommand(INavigationalItem selected)
        {
            return ItemsCollection.Count(v => v.IsSelected) > 0;
        }

        protected override void ExecuteAddItemCommand()
        {
            var vm = new RuleItemVm();
            // The draft name is based on the current count. For example, with three rules the
            // draft is named "Rule4". The empty Guid keeps it out of LoadModel results and makes
            // deletion skip the service.
            var model = new RuleModel { Id = Guid.Empty, Name = $"Rule{_itemsCollection.Count() + 1}" };
            vm.Load(model);
            ItemsCollection.Add(vm);
            vm.RemoveItemCommand = RemoveItemCommand;
            vm.SelectItemCommand = SelectItemCommand;
            vm.MultiSelectCommand = MultiSelectCommand;
            ExecuteSelectItemCommand(vm);
            SelectedRuleItemVm = vm;
            SetError(true);
        }

        protected override async void ExecuteDialogYesCommand()
        {
            try
            {
                HideDialog(_confirmationDialogVm);
                // The chosen rule alone, or every selected rule when no single target was given.
                var rulems = _selectedRulesToDelete == null ? ItemsCollection.Where(v => v.IsSelected).ToList() : [_selectedRulesToDelete as RuleItemVm];
                // Deletions run concurrently. A draft is removed locally without calling the
                // service. A rule the service fails to delete stays in the list, and the returned
                // flags are not used.
                _ = await Task.WhenAll(rulems.Select(async v =>
                {
                    if (v.Id == Guid.Empty)
                    {
                        _ = ItemsCollection.Remove(v);
                        return true;
                    }
                    else if (await _rulesService.DeleteRules(v.Id.ToString()))
                    {
                        _ = ItemsCollection.Remove(v);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }));
                // The selection is rebuilt afterwards. One remaining selected item is shown alone
                // and several are shown together. With none selected the first item is shown, and
                // with an empty list Reset(false) runs.
                SelectedRuleItemVm = null;

                var selected = ItemsCollection.Where(v => v.IsSelected).ToArray();

                if (selected.Any())
                {
                    if (selected.Length == 1)
                    {
                        ExecuteSelectItemCommand(selected.First());
                    }
                    else
                    {
                        LoadSelection(selected);
                    }
                }
                else if (ItemsCollection.Any())
                {
                    ExecuteSelectItemCommand(ItemsCollection.First());
                }
                else
                {
                    Reset(false);
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void ExecuteRemoveItemCommand(INavigationalItem? selected)
        {
            // The target is stored for ExecuteDialogYesCommand, which runs when the user confirms.
            _selectedRulesToDelete = selected;
            base.ShowDialog(this._confirmationDialogVm);
        }
        protected override void OnLogout()
        {
            Unload();
            ItemsCollection.Clear();
            base.OnLogout();
        }
        private void ExecuteMaximumLimitReachedOkCommand()
        {
            HideDialog(_maximumLimitCommandDialogVm);
        }

        private void ExecuteMaxSelCountCommand()
        {
            ShowDialog(_maximumLimitCommandDialogVm);
        }

        /// <summary>
        /// While a draft is selected, only the clicked flag is toggled and the details are not
        /// reloaded. Otherwise the last selected item can't be deselected, because a count of 0
        /// reselects it. For example, with two selected, a click on one leaves one, which becomes
        /// SelectedRuleItemVm; with three or more selected it becomes null.
        /// </summary>
        private void ExecuteMultiSelectCommand(RuleItemVm vm)
        {
            if (SelectedRuleItemVm?.Id == Guid.Empty)
            {
                vm.IsSelected = !vm.IsSelected;
            }
            else
            {
                vm.IsSelected = !vm.IsSelected;
                if (ItemsCollection.Count(v => v.IsSelected) == 0)
                {
                    vm.IsSelected = true;
                    SelectedRuleItemVm = vm;
                }
                else if (ItemsCollection.Count(v => v.IsSelected) == 1)
                {
                    SelectedRuleItemVm = ItemsCollection.First(v => v.IsSelected);
                }
                else
                {
                    SelectedRuleItemVm = null;
                }
                LoadSelection(ItemsCollection.Where(v => v.IsSelected).ToArray());
            }
        }

        /// <summary>
        /// Null clears the details and the selection. Otherwise every flag is cleared and only vm
        /// is marked. HandleSingleSelection then decides whether a save prompt comes first.
        /// </summary>
        private void ExecuteSelectItemCommand(RuleItemVm? vm)
        {
            if (vm == null)
            {
                LoadSelection(null);
                SelectedRuleItemVm = null;
                return;
            }
            ItemsCollection.ToList().ForEach(v => v.IsSelected = false);
            vm.IsSelected = true;
            _selectedRule = vm;
            HandleSingleSelection(vm);
        }

        /// <summary>
        /// Events are ignored while the section is hidden or the global spinner is on, as during
        /// Save and Reset.
        /// </summary>
        private async void HandleRuleStream(SystemEvent s)
        {
            try
            {
                if (IsSelected && !ShowGlobalSpinner)
                {
                    if (s.Operation == Dravavik.Common.Models.Enums.EventOperation.Deleted)
                    {
                        // A deleted rule is removed, and the first item is selected only when no
                        // selected item remains.
                        var t = ItemsCollection.FirstOrDefault(t => t.Id == s.SourceId);

                        if (t != null)
                        {
                            ItemsCollection.Remove(t);

                            if (ItemsCollection.FirstOrDefault(t => t.IsSelected) == null)
                            {
                                ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault());
                            }
                        }
                    }
                    else
                    {
                        // LoadModel clears the list and filters out empty Guids, so a selected
                        // draft is kept here and added back after the reload.
                        var draft = SelectedRuleItemVm?.Id == Guid.Empty ? SelectedRuleItemVm : null;
                        await LoadModel();

                        if (draft != null)
                        {
                            ItemsCollection.Add(draft);
                        }
                        else if (!RuleDetailsVm.AreMultipleSelected)
                        {
                            if (SelectedRuleItemVm != null)
                            {
                                if (_selectedRule != null && _selectedRule.Id != SelectedRuleItemVm.Id)
                                {
                                    SelectedRuleItemVm = _selectedRule;
                                }
                                // The reloaded item with the same Id is looked up, since LoadModel
                                // created new item instances. If it is gone, null clears the
                                // details.
                                var ruleVm = ItemsCollection.FirstOrDefault(t => t.Id == SelectedRuleItemVm.Id);
                                HandleSingleSelection(ruleVm);
                            }
                            else
                            {
                                HandleSingleSelection(ItemsCollection.FirstOrDefault());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private async void HandleSingleSelection(RuleItemVm? ruleVm)
        {
            try
            {
                if (ruleVm != null)
                {
                    // Switching to another rule while edits are pending shows the save dialog and
                    // waits on _tcs, which the dialog completes.
                    if (IsDirty && SelectedRuleItemVm != null && ruleVm.Id != SelectedRuleItemVm.Id)
                    {
                        _tcs = new TaskCompletionSource<bool?>();
                        ShowDialog(this.SaveDialogVm);
                        var result = await _tcs.Task;
                        _tcs = null;
                        HideDialog(this.SaveDialogVm);

                        // True saves and false discards before the switch. Null cancels: the flags
                        // go back to the current rule and the details stay as they are.
                        if (result != null)
                        {
                            if ((bool)result)
                            {
                                await Save(true);
                            }
                            else
                            {
                                Reset(true);
                            }
                            ExecuteSelectItemCommand(ruleVm);
                        }
                        else
                        {
                            ruleVm.IsSelected = false;
                            SelectedRuleItemVm.IsSelected = true;
                        }
                    }
                    else
                    {
                        // Without pending edits, or when the same rule is chosen again, the item
                        // is shown directly.
                        SelectedRuleItemVm = ruleVm;
                        SelectedRuleItemVm.IsSelected = true;
                        LoadSelection(SelectedRuleItemVm);
                    }
                }
                else
                {
                    SelectedRuleItemVm = null;
                    LoadSelection(null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// RuleDetailsVm is only updated while the section is selected. Through params, callers can
        /// pass one item, several, or null.
        /// </summary>
        private void LoadSelection(params RuleItemVm[]? selectedRuleVms)
        {
            if (IsSelected)
            {
                RuleDetailsVm.LoadModel(selectedRuleVms);
            }
        }

        private void RegisterProp()
        {
            RegisterObject(RuleDetailsVm);
        }
    }
}

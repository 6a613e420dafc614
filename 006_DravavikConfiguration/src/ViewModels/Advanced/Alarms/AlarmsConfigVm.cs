/*
 * Runs the alarms settings section. It turns the alarm service's cached list into rows sorted by
 * name, filters them by FilterText, and passes the selected row or rows to the AlarmDetailVm it
 * owns. ExecuteChooseItemCommand asks to save or discard unsaved edits before switching alarms,
 * and ExecuteMultiSelectCommand toggles rows. Both end in LoadSelection, which loads the detail
 * only while the section is shown. Save sends one existing alarm's model to the rules service, and
 * otherwise lets the detail save a new alarm or the common state of several. Deletion, action
 * editing and partner-condition editing each run through a dialog.
 */
using Prism.Commands;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    /// <summary>
    /// Alarms settings section. Lists the alarms of IAlarmService's cache sorted by name, filters them by
    /// FilterText, and keeps AlarmDetailVm loaded with the selected alarm or alarms. Saves go through
    /// IRulesService: a new alarm is added, an existing one updated, several selected ones enabled or disabled
    /// together.
    /// </summary>
    internal class AlarmsConfigVm : NavigationBaseVm<AlarmItemVm>
    {
        private readonly IRulesService _rulesService;
        private readonly IGenericService _genericService;
        private readonly IResourceService _resourceService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Holds the cache subscription, which ends when the section is disposed.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();
        private readonly DialogVm _actionsDialogVm;
        private readonly DialogVm _accessControlDialogVm;
        /// <summary>
        /// The latest alarms from the cache, replaced on each update; LoadItems builds the rows
        /// from it.
        /// </summary>
        private List<AlarmSearchModel> _alarms = [];
        /// <summary>
        /// A copy of the alarm's actions being edited in the actions dialog; it reaches
        /// AlarmDetailVm only on OK.
        /// </summary>
        private OnOffActionVm _editedActions;
        private ConfigAccessControlVm _accessControlVm;
        private AlarmItemVm _selectedAlarmItemVm;
        /// <summary>
        /// The row chosen for deletion, or null when the page's remove button deletes all selected
        /// rows.
        /// </summary>
        private INavigationalItem _selectedAlarmsToDelete;
        private DelegateCommand<AlarmItemVm> _selectItemCommand;
        private DelegateCommand<AlarmItemVm> _multiSelectCommand;
        private DelegateCommand<ActionManagerVm> _deleteActionCommand;

        public AlarmsConfigVm(IRulesService rulesService, IAlarmService alarmService, IResourceService resourceService,
            IEventService eventService, IScheduleService scheduleService, IGenericService genericService,
            IProcedureService procedureService, IUserManagementService userManagementService, IDialogService dialogService)
        {
            _rulesService = rulesService;
            _genericService = genericService;
            _resourceService = resourceService;
            _dialogService = dialogService;
            DisplayName = "Alarms";
            IconKey = ConfigIconKeys.Alarms;
            SectionCategory = SectionCategory.Advanced;
            Order = 4;
            // A null name or filter counts as empty text, so an empty filter matches every row.
            ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
            ItemCollectionView.Filter = v =>
                v is AlarmItemVm m && (m.Name ?? string.Empty).Contains(FilterText ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            TrackErrors = true;
            // Text of the delete confirmation that ExecuteRemoveItemCommand shows.
            _confirmationDialogVm.Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("on_delete_alarm"),
                OkContent = "Yes",
                CancelContent = "No"
            };
            // OK hands the edited copy to the detail, while cancel only hides the dialog, so the
            // copy's edits are dropped.
            _actionsDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 650,
                ShowHeader = true,
                Header = "actions",
                OkCommand = new DelegateCommand(ExecuteActionsOkCommand),
                CancelCommand = new DelegateCommand(() => HideDialog(_actionsDialogVm))
            };
            // Its OkCommand is set each time the partner editor opens, in ExecuteLprConfigCommand.
            _accessControlDialogVm = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 650,
                ShowHeader = true,
                Header = "partner_config_title",
                CancelCommand = new DelegateCommand(() => HideDialog(_accessControlDialogVm))
            };
            // The detail shares the section's save and cancel commands, and the action editor is
            // enabled only when AlarmDetailVm.CanExecuteConfigAction allows it.
            AlarmDetailVm = new AlarmDetailVm(rulesService, scheduleService, eventService, resourceService, genericService,
                procedureService, userManagementService, dialogService)
            {
                ActionConfigCommand = new DelegateCommand(ExecuteActionConfigCommand, () => AlarmDetailVm.CanExecuteConfigAction()),
                LPRConfigCommand = new DelegateCommand(ExecuteLprConfigCommand),
                SaveCommand = SaveCommand,
                CancelCommand = CancelCommand
            };

            // A reloaded alarm list (after any alarm is added or changed) is shown at once unless the
            // section is hidden, saving, or holds unsaved edits.
            _disposables.Add(alarmService.CachedAlarms.ObserveOn(RxApp.MainThreadScheduler).Subscribe(v =>
            {
                // A null cache becomes an empty list.
                _alarms = v ?? [];
                if (IsSelected && !ShowGlobalSpinner && !IsDirty)
                    LoadItems();
            }));
        }

        public AlarmDetailVm AlarmDetailVm { get; }

        public DelegateCommand<AlarmItemVm> MultiSelectCommand => _multiSelectCommand ??= new DelegateCommand<AlarmItemVm>(ExecuteMultiSelectCommand);

        public AlarmItemVm SelectedAlarmItemVm
        {
            get => _selectedAlarmItemVm;
            set => SetProperty(ref _selectedAlarmItemVm, value);
        }

        public DelegateCommand<AlarmItemVm> SelectItemCommand => _selectItemCommand ??= new DelegateCommand<AlarmItemVm>(ExecuteChooseItemCommand);

        public override void Dispose()
        {
            _disposables.Dispose();
            AlarmDetailVm.Dispose();
            base.Dispose();
        }

        public override async Task Handle(object metaInfo)
        {
            // Only a shown section loads the detail and rows, but the navigation is logged either
            // way.
            if (IsSelected)
            {
                ShowSpinner = true;
                // The detail is initialized first; building the rows then selects a row and loads
                // it into the detail.
                await AlarmDetailVm.InitModel();
                LoadItems();
                ShowSpinner = false;
            }

            await _auditLogger.Log("ConfigAlarms", "Navigation", "Click", "Clicked to: Alarms");
        }

        public override void Reset(bool suppressSpinner)
        {
            // An unsaved alarm (empty Id) only exists here, so reverting removes it.
            if (SelectedAlarmItemVm?.Id == Guid.Empty)
            {
                ItemsCollection.Remove(SelectedAlarmItemVm);
                // The first remaining row becomes the selection, or none when the list is empty.
                ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault());
            }
            else
            {
                // Reloading the selected rows into the detail brings back their saved state.
                LoadSelection(ItemsCollection.Where(v => v.IsSelected).ToArray());
            }

            AlarmDetailVm.Reset();
            ResetChangeStatus();
        }

        public override async Task Save(bool suppressSpinner)
        {
            // ExecuteChooseItemCommand passes true when it saves before leaving an alarm.
            ShowGlobalSpinner = !suppressSpinner;
            bool saved;

            try
            {
                // Several selected alarms only take the common enabled state (AlarmDetailVm.Save).
                RulePayloadModel payload = AlarmDetailVm.AreMultipleSelected ? null : AlarmDetailVm.GetModel();
                // Example: an edited existing alarm has a non-empty Id and is updated through the
                // rules service; a new alarm (empty Id) or several selected alarms (null payload)
                // are saved by AlarmDetailVm.Save.
                saved = payload != null && payload.Id != Guid.Empty
                    ? await _rulesService.UpdateAlarms(payload)
                    : await AlarmDetailVm.Save(true, payload);

                if (saved && payload != null)
                    SelectedAlarmItemVm.Name = payload.Name;
            }
            catch (Exception)
            {
                // A failed save leaves the change state untouched, so the edits stay pending.
                saved = false;
            }

            // Baselines are reset only after a successful save.
            if (saved)
            {
                AlarmDetailVm.Reset();
                ResetChangeStatus();
            }

            ShowGlobalSpinner = false;
        }

        public override void Unload()
        {
            // Leaving the section clears the selection, the spinner and the change state.
            SelectedAlarmItemVm = null;
            ShowSpinner = false;
            ResetChangeStatus();
            AlarmDetailVm.Unload();
            base.Unload();
        }

        protected override bool CanExecuteRemoveItemCommand(INavigationalItem selected)
        {
            // Remove is allowed while any row is selected.
            return ItemsCollection.Any(v => v.IsSelected);
        }

        protected override void ExecuteAddItemCommand()
        {
            // Example: with 3 rows the new alarm is named Alarm4; its empty Id marks it as unsaved
            // until Save.
            var vm = NewItem(new AlarmSearchModel { Id = Guid.Empty.ToString(), Name = $"Alarm{ItemsCollection.Count + 1}" });
            ItemsCollection.Add(vm);
            ExecuteSelectItemCommand(vm);
        }

        protected override async void ExecuteDialogYesCommand()
        {
            try
            {
                HideDialog(_confirmationDialogVm);
                // A null target (the page's remove button) deletes every selected alarm.
                var alarms = _selectedAlarmsToDelete == null
                    ? ItemsCollection.Where(v => v.IsSelected).ToList()
                    : [(AlarmItemVm)_selectedAlarmsToDelete];

                foreach (var alarm in alarms)
                {
                    // An unsaved alarm is only taken off the list, while a saved one is removed
                    // only when the service reports the deletion.
                    if (alarm.Id == Guid.Empty || await _rulesService.DeleteAlarms(alarm.Id.ToString()))
                        ItemsCollection.Remove(alarm);
                }

                ResetChangeStatus();
                // The selection moves to a row that is still selected, or else to the first row.
                ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault(v => v.IsSelected) ?? ItemsCollection.FirstOrDefault());
            }
            catch (Exception)
            {
            }
        }

        protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
        {
            _selectedAlarmsToDelete = selected;
            ShowDialog(_confirmationDialogVm);
        }

        protected override void OnLogout()
        {
            // The selection and the detail are cleared before the rows are dropped.
            Unload();
            ItemsCollection.Clear();
            base.OnLogout();
        }

        private AlarmItemVm NewItem(AlarmSearchModel model)
        {
            // Every row shares the section's select, multi-select and remove commands.
            var vm = new AlarmItemVm
            {
                SelectItemCommand = SelectItemCommand,
                MultiSelectCommand = MultiSelectCommand,
                RemoveItemCommand = RemoveItemCommand
            };
            vm.Load(model);
            return vm;
        }

        /// <summary>
        /// Rebuilds the list from the cached alarms, keeping the selected alarm selected when it is still there.
        /// </summary>
        private void LoadItems()
        {
            // The id is read before the rows are cleared, so the same alarm can be selected again
            // after the rebuild.
            var selectedId = SelectedAlarmItemVm?.Id;
            ItemsCollection.Clear();
            ItemsCollection.AddRange(_alarms.Select(NewItem).OrderBy(v => v.Name));
            ExecuteSelectItemCommand(ItemsCollection.FirstOrDefault(v => v.Id == selectedId) ?? ItemsCollection.FirstOrDefault());
            // The detail is registered with the section after the selection has been loaded into
            // it.
            RegisterObject(AlarmDetailVm);
        }

        /// <summary>
        /// Leaving an alarm with unsaved edits asks first, as the rules page does: save, discard, or (cancel) stay.
        /// </summary>
        private async void ExecuteChooseItemCommand(AlarmItemVm vm)
        {
            // Only switching from the current alarm to another one while edits are unsaved shows
            // the prompt.
            if (IsDirty && SelectedAlarmItemVm != null && vm != SelectedAlarmItemVm)
            {
                // The save dialog's answer arrives through _tcs: null keeps the current alarm,
                // true saves first, and any other value discards the edits.
                _tcs = new TaskCompletionSource<bool?>();
                ShowDialog(SaveDialogVm);
                var result = await _tcs.Task;
                _tcs = null;
                HideDialog(SaveDialogVm);

                if (result == null)
                {
                    // Cancelling restores the row highlight to the current alarm.
                    vm.IsSelected = false;
                    SelectedAlarmItemVm.IsSelected = true;
                    return;
                }

                if (result == true)
                    await Save(true);
                else
                    Reset(true);
            }

            ExecuteSelectItemCommand(vm);
        }

        private void ExecuteSelectItemCommand(AlarmItemVm vm)
        {
            // Single selection: every other row is deselected.
            ItemsCollection.ToList().ForEach(v => v.IsSelected = v == vm);
            SelectedAlarmItemVm = vm;
            // A null row passes null on to the detail.
            LoadSelection(vm == null ? null : [vm]);
        }

        private void ExecuteMultiSelectCommand(AlarmItemVm vm)
        {
            vm.IsSelected = !vm.IsSelected;
            // The toggled state is read back from all rows, so the selection can hold several
            // alarms.
            var selected = ItemsCollection.Where(v => v.IsSelected).ToArray();

            // At least one alarm stays selected.
            if (selected.Length == 0)
            {
                vm.IsSelected = true;
                selected = [vm];
            }

            // SelectedAlarmItemVm is set only when exactly one row is selected.
            SelectedAlarmItemVm = selected.Length == 1 ? selected[0] : null;
            LoadSelection(selected);
        }

        private void LoadSelection(params AlarmItemVm[] items)
        {
            // While the section is hidden the detail is not loaded; Handle loads it on the next
            // navigation.
            if (IsSelected)
                AlarmDetailVm.LoadModel(items);
        }

        /// <summary>
        /// The alarm's actions are edited on a copy; OK hands the copy to AlarmDetailVm, which counts the new
        /// set as a change.
        /// </summary>
        private void ExecuteActionConfigCommand()
        {
            var current = AlarmDetailVm.OnOffActionVm;
            // Each action's model is cloned as an OnAction or OffAction and rebuilt into a new
            // OnOffActionVm, so dialog edits leave the current actions alone until OK; actions
            // whose GetModel returns null are dropped.
            _editedActions = AlarmDetailVm.LoadAction(
                current.ActionOn.Select(v => v.GetModel()).Where(v => v != null).Select(v => v.CloneToType<OnAction>()).ToList(),
                current.ActionOff.Select(v => v.GetModel()).Where(v => v != null).Select(v => v.CloneToType<OffAction>()).ToList());
            // The copy gets its own add and delete commands, which act on _editedActions.
            _editedActions.AddActionCommand = new DelegateCommand<string>(ExecuteAddActionCommand);
            _editedActions.ActionOn.Concat(_editedActions.ActionOff).ToList().ForEach(v => v.DeleteCommand = DeleteActionCommand);
            _actionsDialogVm.Content = _editedActions;
            ShowDialog(_actionsDialogVm);
        }

        private DelegateCommand<ActionManagerVm> DeleteActionCommand => _deleteActionCommand ??= new DelegateCommand<ActionManagerVm>(v =>
        {
            _editedActions.Remove(v);
        });

        /// <summary>
        /// "On" adds a start action, anything else an end action.
        /// </summary>
        private void ExecuteAddActionCommand(string eventActionType)
        {
            // A newly added action uses the same delete command as the copied ones.
            var action = ActionManagerVm.Create(eventActionType, _rulesService, _genericService, _resourceService, _dialogService);
            action.DeleteCommand = DeleteActionCommand;
            _editedActions.Add(action);
        }

        private void ExecuteActionsOkCommand()
        {
            HideDialog(_actionsDialogVm);
            // Cancel never reaches this point, so only OK replaces the detail's actions.
            AlarmDetailVm.OnOffActionVm = _editedActions;
        }

        /// <summary>
        /// The partner conditions (LPR or access control) are edited in their own editor; its Save takes them
        /// back into the alarm.
        /// </summary>
        private void ExecuteLprConfigCommand()
        {
            // A fresh editor is built from the detail's current partner state each time it opens.
            _accessControlVm = AlarmDetailVm.GetAccessControlVm();
            _accessControlVm.SaveCommand = new DelegateCommand(() =>
            {
                HideDialog(_accessControlDialogVm);
                AlarmDetailVm.LoadAccessControlState(_accessControlVm);
            });
            _accessControlVm.CancelCommand = new DelegateCommand(() => HideDialog(_accessControlDialogVm));
            _accessControlDialogVm.Content = _accessControlVm;
            // The dialog's OK runs the same save as the editor's own button.
            _accessControlDialogVm.OkCommand = _accessControlVm.SaveCommand;
            ShowDialog(_accessControlDialogVm);
        }
    }
}

/*
 * Edits a rule action that shows live camera video. The user picks up to four cameras from a
 * filterable list, a monitor, a tile from 1 to 36 and optionally target users, and GetModel packs
 * these into a LiveViewActionModel. LoadModel fills the selections from a stored action and
 * snapshots them through RegisterChanges, so later edits can be compared against them; Reset
 * reloads that action. Camera choices come in through each item's IsSelected change event into
 * Rvm_PropertyChanged, which rebuilds SelectedResourceModel, and _ignorePropChange stops that
 * handler from reacting to bulk updates. ValidateError flags the item whenever a needed tile or
 * any camera is missing.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Dravavik.Configuration.ViewModels.Advanced.Alarms;
using System;
using Dravavik.Configuration.Contracts;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using System.Windows;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Services;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.Models;
using Action = Dravavik.Configuration.Models.Action;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    public class DisplayLiveVideo : ActionItemBase
    {
        readonly IResourceService _resourceService;
        readonly IDialogService _dialogService;
        readonly UsersListDialogVm _usersListDialogVm;
        readonly DialogVm _selectUserDialogVm;
        readonly AlertVm _alertVm;
        readonly DialogVm _alertDialogVm;
        string _selectedUser;
        List<ItemVm> _selectedResourceModel;
        Item _selectedMonitorId;
        KeyValuePair<string, int> _selectedTile;
        string _resourceDisplayText;
        bool _isTileEnabled;
        bool _canShowUser;
        DelegateCommand _editCommand;
        DelegateCommand _okDialogCommand;
        DelegateCommand _cancelDialogCommand;
        /// <summary>
        /// Taken from the loaded action and written back unchanged by GetModel; it stays 0 if no
        /// action was loaded.
        /// </summary>
        protected int _priority;
        protected List<Targets> _targets;
        /// <summary>
        /// The action last passed to LoadModel. OnSelectedMonitorIdChanged reads its tile number,
        /// and Reset reloads from it.
        /// </summary>
        protected Action _action;
        /// <summary>
        /// While true, Rvm_PropertyChanged ignores IsSelected changes, so code that sets many flags
        /// at once does not rebuild the selection for each item.
        /// </summary>
        protected bool _ignorePropChange;

        public DisplayLiveVideo(IRulesService rulesService,
                                IGenericService genericService,
                                IResourceService resourceService,
                                List<Item> monitorIdList,
                                IDialogService dialogService)
        {
            _resourceService = resourceService;
            _dialogService = dialogService;

            Type = "LiveViewAction";
            Text = "Display Live Video";

            // Only camera resources are offered, and their ids are kept as strings so they can be
            // compared with the stored SourceIds.
            ResourceModelList = [.. _resourceService.ResourceStreamModels
                                .Where(v => v.ResourceType == ResourceType.Camera)
                                .Select(v => new ItemVm()
                                {
                                    Id = v.Id.ToString(),
                                    Name = v.Name
                                })];
            // With no cameras the item is disabled, and the validation calls guarded by IsEnabled
            // are skipped.
            IsEnabled = ResourceModelList.Any();
            SelectedResourceModel = [];

            MonitorIdList = monitorIdList;

            // Produces 37 entries: a placeholder with value 0 at index 0, then "1" to "36" with
            // matching values. ValidateError treats value 0 as no tile chosen.
            var tileList = Enumerable.Range(1, 36).Select(v => new KeyValuePair<string, int>(v.ToString(), v)).ToList();
            tileList.Insert(0, new KeyValuePair<string, int>("Select tile", 0));
            TileList = tileList;

            _usersListDialogVm = new UsersListDialogVm(rulesService, genericService);
            // Referencing OkDialogCommand and CancelDialogCommand here creates those lazy
            // commands, so the dialog's buttons are bound to the same instances the properties
            // return.
            _selectUserDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 650,
                Height = 500,
                ShowHeader = true,
                Content = _usersListDialogVm,
                Header = "Users",
                ShowActionButtons = true,
                CancelCommand = CancelDialogCommand,
                CancelCaptionKey = "cancel",
                OkCommand = OkDialogCommand,
                OkCaptionKey = "apply"
            };

            // At construction no cameras are selected, so the count formatted here is 0.
            // Rvm_PropertyChanged rewrites this text before each time the alert is shown.
            _alertVm = new AlertVm()
            {
                Content = string.Format(_localeService.GetLocaleString("resource_limit_msg_rule"), SelectedResourceModel?.Count()),
                OkContent = "Ok",
                IsCancelVisible = false
            };
            _alertDialogVm = new DialogVm()
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400,
                Height = 220,
                Content = _alertVm,
                ShowHeader = true,
                Header = _localeService.GetLocaleString("limit_reached_title"),
                ShowCancelButton = false,
                OkCommand = new DelegateCommand(() => { HideDialog(_alertDialogVm); }),
                CancelCommand = new DelegateCommand(() => { HideDialog(_alertDialogVm); })
            };

            // This starts on the "Select tile" placeholder. Setting the monitor next runs
            // OnSelectedMonitorIdChanged when the value changes, which may enable the tile picker
            // and reset the tile.
            SelectedTile = TileList.FirstOrDefault();
            SelectedMonitorId = MonitorIdList.FirstOrDefault();
            ResourceDisplayText = SelectedResourceModel.Count > 0 ? $"{SelectedResourceModel.Count} {ResourceKeys.Selected}" :
                _localeService.GetLocaleString(ResourceKeys.SelectResources);
            if (IsEnabled)
                ValidateError();
            // Runs once. It hooks every camera item's change event and builds the filtered view
            // that the list binds to.
            LoadResourceList();
        }

        public string SelectedUser
        {
            get => _selectedUser;
            set => SetProperty(ref _selectedUser, value);
        }

        public List<ItemVm> ResourceModelList { get; }

        public List<ItemVm> SelectedResourceModel
        {
            get => _selectedResourceModel;
            set => SetProperty(ref _selectedResourceModel, value, OnSelectedResourceModelChanged);
        }

        public List<Item> MonitorIdList { get; set; }

        public Item SelectedMonitorId
        {
            get => _selectedMonitorId;
            set => SetProperty(ref _selectedMonitorId, value, OnSelectedMonitorIdChanged);
        }

        public List<KeyValuePair<string, int>> TileList { get; }

        public KeyValuePair<string, int> SelectedTile
        {
            get => _selectedTile;
            set
            {
                SetProperty(ref _selectedTile, value);
                if (IsEnabled)
                    ValidateError();
            }
        }

        public string ResourceDisplayText
        {
            // Falls back to the localized prompt whenever no text has been set.
            get => _resourceDisplayText ?? _localeService.GetLocaleString(ResourceKeys.SelectResources);
            set => SetProperty(ref _resourceDisplayText, value);
        }

        public bool IsTileEnabled
        {
            get => _isTileEnabled;
            set => SetProperty(ref _isTileEnabled, value);
        }

        public bool CanShowUser
        {
            get => _canShowUser;
            set => SetProperty(ref _canShowUser, value);
        }

        public DelegateCommand EditCommand =>
            _editCommand ?? (_editCommand = new DelegateCommand(ExecuteEditCommand));

        public DelegateCommand OkDialogCommand =>
            _okDialogCommand ?? (_okDialogCommand = new DelegateCommand(ExecuteOkDialogCommand));

        public DelegateCommand CancelDialogCommand => _cancelDialogCommand ??
           (_cancelDialogCommand = new DelegateCommand(ExecuteCancelDialogCommand));

        /// <summary>
        /// Resets the user dialog and feeds it the current Targets before showing it, so the dialog
        /// opens on what this action holds now.
        /// </summary>
        void ExecuteEditCommand()
        {
            _usersListDialogVm.InitUser();
            _usersListDialogVm.LoadModel(Targets);
            _dialogService.ShowDialog(_selectUserDialogVm);
        }

        void ExecuteOkDialogCommand()
        {
            var model = _usersListDialogVm.GetSelectedUser();
            var anySelectedUser = model?.Any() ?? false;

            // Shows "All Users" both when the all-users flag is set and when nothing is picked;
            // any other pick shows "Custom". Each picked user becomes a Username target, and a
            // null pick leaves Targets null.
            SelectedUser = (_usersListDialogVm.IsAllUsersSelected || !anySelectedUser) ? "All Users" : "Custom";
            Targets = model?.Select(v => new Targets() { TargetType = "Username", TargetValue = v.Name })?.ToList();
            _dialogService.HideDialog(_selectUserDialogVm);
        }

        void ExecuteCancelDialogCommand()
        {
            _dialogService.HideDialog(_selectUserDialogVm);
        }

        private void OnSelectedResourceModelChanged() { }

        private void OnSelectedMonitorIdChanged()
        {
            // The placeholder and "Alarm Monitor" take no tile, so the picker is locked on the
            // placeholder. Any other monitor restores the stored tile, or the placeholder when
            // there is no action. A stored tile number missing from the list, such as 40, gives
            // the default pair with a null key and value 0.
            if (SelectedMonitorId.Name == "Select Monitor" || SelectedMonitorId.Name == "Alarm Monitor")
            {
                IsTileEnabled = false;
                SelectedTile = TileList.FirstOrDefault();
            }
            else
            {
                IsTileEnabled = true;
                SelectedTile = _action == null ? TileList.FirstOrDefault() :
                          TileList.FirstOrDefault(v => v.Value == _action.Data.TileNumber);
            }
            // User targeting is offered only while no monitor is chosen.
            CanShowUser = SelectedMonitorId.Name == "Select Monitor" ? true : false;
            if (IsEnabled)
                ValidateError();
        }

        public List<Targets> Targets
        {
            get => _targets;
            set => SetProperty(ref _targets, value);
        }

        public override void LoadModel(Action action)
        {
            ClearRegistries();
            _action = action;

            if (_action != null)
            {
                _priority = action.Data.Priotiry;
                Targets = action.Data.Targets;
            }
            // Cleared so the monitor callback restores the stored tile even when the stored monitor
            // is already selected, as on Reset.
            _selectedMonitorId = null;
            SelectedMonitorId = _action != null ? MonitorIdList.FirstOrDefault(v => v.Value == _action.Data?.MonitorId) ??
                    MonitorIdList.FirstOrDefault() : MonitorIdList.FirstOrDefault();
            // Picks cameras whose ids appear in SourceIds. When SourceIds is null, the null result
            // falls through ?? to a match on the single SourceId. For example, SourceIds ["a","b"]
            // selects a and b, and a null SourceIds with SourceId "c" selects c.
            SelectedResourceModel = _action == null ? [] :
                ResourceModelList.Where(v => _action.Data?.SourceIds?.Any(a => a.Equals(v.Id.ToString())) ?? _action.Data?.SourceId.ToString() == v.Id).ToList();
            // The flags are set under the guard, so the handler does not replace the list just
            // built from the action.
            _ignorePropChange = true;
            SelectedResourceModel.ToList().ForEach(v => v.IsSelected = true);
            _ignorePropChange = false;
            ResourceDisplayText = SelectedResourceModel.Count > 0 ? $"{SelectedResourceModel.Count} {ResourceKeys.Selected}" :
                _localeService.GetLocaleString(ResourceKeys.SelectResources);
            // Only the camera count is checked here. The tile rule was already applied when the
            // monitor was set above.
            SetError(SelectedResourceModel.Count == 0);
            SelectedUser = _targets != null && _targets.Any() ? "Custom" : "All Users";
            RegisterChanges();
        }

        /// <summary>
        /// Each check captures the current value and compares against it later. Lists and Targets
        /// are compared by reference, so assigning a new list with the same contents still counts
        /// as a change. The tile is compared only by its key.
        /// </summary>
        protected void RegisterChanges()
        {
            var selectedResourceModel = SelectedResourceModel;
            RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel != selectedResourceModel);

            var monitorId = SelectedMonitorId;
            RegisterProp(nameof(SelectedMonitorId), () => SelectedMonitorId != monitorId);

            var selectedTile = SelectedTile;
            RegisterProp(nameof(SelectedTile), () => SelectedTile.Key != selectedTile.Key);

            var target = Targets;
            RegisterProp(nameof(Targets), () => Targets != target);

            var selectedUser = SelectedUser;
            RegisterProp(nameof(SelectedUser), () => SelectedUser != selectedUser);
        }

        public override ActionModel GetModel()
        {
            return new ActionModel()
            {
                Type = Type,
                Data = new LiveViewActionModel()
                {
                    Priotiry = _priority,
                    Targets = _targets,
                    SourceId = Guid.Empty.ToString(),
                    SourceIds = [.. SelectedResourceModel.Select(v => v.Id.ToString())],
                    MonitorId = SelectedMonitorId.Value,
                    TileNumber = SelectedTile.Value
                }
            };
        }

        private void LoadResourceList()
        {
            ResourceModelList?.ForEach(v => v.PropertyChanged += Rvm_PropertyChanged);
            // Any earlier visitor is disposed before it is replaced, so only one view stays tied
            // to ResourceModelList.
            _collectionViewVisitor?.Dispose();
            _collectionViewVisitor = new CollectionViewVisitor<ItemVm>(ResourceModelList, IsValid);
            ResourceCollection = _collectionViewVisitor.CollectionView;
            ResourceMarkAndApply();
            RegisterChanges();
        }

        ICollectionView _resourceCollectionView;
        ICollectionViewVisitor<ItemVm> _collectionViewVisitor;

        public ICollectionView ResourceCollection
        {
            get => _resourceCollectionView;
            set => SetProperty(ref _resourceCollectionView, value);
        }

        string _filterText;

        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value, ResourceMarkAndApply);
        }

        /// <summary>
        /// Reapplies the filter whenever FilterText changes. Any exception from the visitor is
        /// caught and dropped, so it never leaves this async void method.
        /// </summary>
        private async void ResourceMarkAndApply()
        {
            try
            {
                if (_collectionViewVisitor != null)
                    await _collectionViewVisitor.MarkAndApply();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A blank filter lets every camera through. Otherwise the trimmed text is matched as a
        /// case-insensitive substring, so " lobby " matches "Main Lobby Cam".
        /// </summary>
        bool IsValid(ItemVm vm)
        {
            return string.IsNullOrWhiteSpace(FilterText) ||
                vm.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        DelegateCommand _clearFilterTextCommand;

        public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??
            (_clearFilterTextCommand = new DelegateCommand(ExecuteClearFilterText));

        void ExecuteClearFilterText()
        {
            FilterText = string.Empty;
        }

        protected virtual void Rvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_ignorePropChange && e.PropertyName == nameof(ItemVm.IsSelected))
            {
                // The guard is raised while the list and display text are rebuilt from every
                // item's IsSelected, so these updates are not handled as new picks.
                var vm = sender as ItemVm;
                _ignorePropChange = true;
                SelectedResourceModel = [.. ResourceModelList?.Where(v => v.IsSelected).ToList() ?? []];
                ResourceDisplayText = SelectedResourceModel.Count > 0 ? $"{SelectedResourceModel.Count} {ResourceKeys.Selected}" :
                    _localeService.GetLocaleString(ResourceKeys.SelectResources);
                _ignorePropChange = false;
                ValidateError();

                // Picking a fifth camera clears that camera's flag. If the item raises its change
                // event for this, the handler runs again and shrinks the list back to four, so the
                // alert shows the count left after that.
                if (SelectedResourceModel.Count > 4)
                {
                    vm.IsSelected = false;
                    _alertVm.Content = string.Format(_localeService.GetLocaleString("resource_limit_msg_rule"), SelectedResourceModel?.Count());
                    _dialogService.ShowDialog(_alertDialogVm);
                }
            }
        }

        protected void ValidateError()
        {
            // An error is reported when the tile picker is enabled but still on the placeholder
            // (key "Select tile" or value 0), or when no camera is selected. For example, a chosen
            // monitor with tile 5 and two cameras passes, while the same setup with tile 0 fails.
            SetError((IsTileEnabled && SelectedTile.Key == "Select tile") ||
                ((_selectedTile.Value == 0 && IsTileEnabled) || SelectedResourceModel.Count == 0));
        }

        public override void OnItemSelected()
        {
            ValidateError();
        }

        public override string SelectedData => string.Join("\n", SelectedResourceModel.Select(v => v.Name).ToList());

        public override bool ActionItemPropChanged(PropertyChangedEventArgs e)
        {
            // Only changes to the tile state and the camera selection are reported as changes to
            // this action item.
            return e.PropertyName is (nameof(IsTileEnabled) or nameof(SelectedTile) or nameof(SelectedResourceModel));
        }

        public override void Reset()
        {
            // Clearing every flag goes through the change handler and empties the selection first.
            // LoadModel then restores the stored cameras, monitor, tile and targets.
            if (IsDirty && _action != null)
            {
                ResourceModelList.ForEach(v => v.IsSelected = false);

                LoadModel(_action);
            }
            base.Reset();
        }

        /// <summary>
        /// Releases the dialogs this item created and drops its reference to the loaded action.
        /// </summary>
        public override void Dispose()
        {
            _action = null;
            _usersListDialogVm.Dispose();
            _selectUserDialogVm.Dispose();
            _alertDialogVm.Dispose();
            base.Dispose();
        }
    }
}

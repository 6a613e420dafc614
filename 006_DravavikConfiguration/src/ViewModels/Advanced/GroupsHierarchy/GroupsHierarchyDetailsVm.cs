/*
 * Builds and maintains a tree of resource groups and devices for editing. Load fetches a flat list
 * from the hierarchy config service, turns each entry into a group or device item, and links the
 * items under Root by ParentId. Two stream subscriptions made in the constructor start reloads
 * while IsLoaded is true; one of them only acts when Load has asked for a retry through
 * _loadRequested because device models were missing. Selection changes anywhere in the tree
 * re-evaluate DeleteSelectedCommand, which confirms through a dialog and then deletes selected
 * items recursively. Unload disposes the previous tree before each rebuild.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using System.Reactive;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy
{
    /// <summary>
    /// SetProperty, RegisterObject, ClearRegistries, ResetChangeStatus, ShowDialog and HideDialog
    /// are not defined here and come from ChangeNotifier; TrackErrors is switched on in the
    /// constructor.
    /// </summary>
    public class GroupsHierarchyDetailsVm : ChangeNotifier
    {
        protected DialogVm _confirmationDialog;
        private readonly IGroupsHierarchyConfigService _groupHierarchyConfigService;
        private readonly IResourceService _resourceService;
        private readonly IResourceVmFactory _resourceVmFactory;

        private readonly ISystemLogger _systemLogger;

        /// <summary>
        /// Load sets this when device models are not yet available. The ResourceStream subscription
        /// consumes it once, clearing it before it starts the retry.
        /// </summary>
        private bool _loadRequested = false;
        /// <summary>
        /// Holds the last list Load fetched. IsNewlyAdded compares against it, so it is null until
        /// a fetch has completed.
        /// </summary>
        private List<GroupHierarchyModel> _resourceGroupsFlat;
        private HierarchyTreeGroupItem _root;
        private object _tag;
        private bool _isGroupsTreeviewExpanded;
        private ResourceTreeItem _selectedTreeItem;
        private bool _showGlobalSpinner;
        private ICommand _collapseAllCommand;
        private DelegateCommand _deleteSelectedCommand;
        private ICommand _expandAllCommand;
        /// <summary>
        /// Holds both stream subscriptions so Dispose can end them together.
        /// </summary>
        private readonly global::System.Reactive.Disposables.CompositeDisposable _disposables = new();

        #region Constructor

        public GroupsHierarchyDetailsVm(
            ISystemLogger systemLogger, IResourceService resourceService,
            IGroupsHierarchyConfigService groupHierarchyConfigService, IResourceVmFactory resourceVmFactory)
        {
            _systemLogger = systemLogger;
            _resourceVmFactory = resourceVmFactory;
            TrackErrors = true;
            _resourceService = resourceService;
            _groupHierarchyConfigService = groupHierarchyConfigService;

            // Reloads only when the view is loaded, the emitted value is non-null and an earlier
            // Load stopped for lack of device models.
            _disposables.Add(_resourceService.ResourceStream.Subscribe((v) =>
            {
                if (IsLoaded)
                {
                    if (v is null)
                        return;
                    if (_loadRequested)
                    {
                        _loadRequested = false;
                        _ = Load(false);
                    }
                }
            }));

            // Any group change reloads the tree, but only once device models exist; otherwise Load
            // would just set _loadRequested again.
            _disposables.Add(_resourceService.ResourceGroupStream.Subscribe((v) =>
            {
                if (IsLoaded && _resourceService.ResourceStreamModels != null)
                    _ = Load(false);
            }));

            // One dialog instance is reused for every delete confirmation. Cancel only hides it,
            // and ExecuteDeleteSelectedCommand supplies a new OK action each time.
            _confirmationDialog = new DialogVm
            {
                Margin = new System.Windows.Thickness(0, 150, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialog))
            };
        }

        #endregion Constructor

        #region Properties

        public HierarchyTreeGroupItem Root
        {
            get => _root;
            set => SetProperty(ref _root, value);
        }

        public object Tag
        {
            get => _tag;
            set => SetProperty(ref _tag, value);
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Disposes the tree and clears IsLoaded so stream emissions stop triggering reloads, then
        /// resets registries and change tracking.
        /// </summary>
        public void Cleanup()
        {
            Unload();
            IsLoaded = false;
            ClearRegistries();
            ResetChangeStatus();
        }

        public override void Dispose()
        {
            _disposables.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Example: after a load that returned ids A and B, a model with id C gives true. This
        /// needs a completed fetch in Load first.
        /// </summary>
        public bool IsNewlyAdded(GroupHierarchyModelBase rgm)
        {
            // Check if the resource group is newly added and not yet saved in the database.
            return !_resourceGroupsFlat.Any(tgf => tgf.Id == rgm.Id);
        }

        public async Task Load(bool suppressSpinner)
        {
            try
            {
                // A visible load in progress blocks re-entry. Loads started with suppressSpinner
                // leave the flag false, so they do not block later calls.
                if (ShowGlobalSpinner == true)
                    return;
                ClearRegistries();
                ResetChangeStatus();
                ShowGlobalSpinner = !suppressSpinner;
                _resourceGroupsFlat = await _groupHierarchyConfigService.GetResourceGroupsFlatTree();
                if (_resourceGroupsFlat == null)
                {
                    ShowGlobalSpinner = false;
                    return;
                }

                RegisterObject(Root, true);

                // Disposes the previous tree and nulls _root. The build below then sets a root
                // only from a group entry with no ParentId.
                Unload();

                // Device items need ResourceStreamModels to be resolved. Without them the build is
                // postponed, and the ResourceStream subscription retries it.
                if (_resourceService.ResourceStreamModels == null)
                {
                    _loadRequested = true;
                    ShowGlobalSpinner = false;
                    return;
                }

                // First pass: create group items keyed by id. The group named UNGROUPED gets no
                // item; its id is kept so its children are skipped below. If several groups have a
                // null ParentId, the last one becomes _root. A duplicate group id makes dict.Add
                // throw, which ends up in the catch.
                Guid? ungroupId = null;
                Dictionary<Guid?, IHierarchyTreeItem> dict = new();

                _resourceGroupsFlat.ForEach(v =>
                {
                    if (v.Type == ResourceType.ResourceGroup)
                    {
                        if (v.Name == "UNGROUPED")
                            ungroupId = v.Id;
                        else
                        {
                            var r = GetObject(v);
                            if (r != null)
                            {
                                dict.Add(v.Id, r);
                                if (v.ParentId == null)
                                    _root = r as HierarchyTreeGroupItem;
                            }
                        }
                    }
                });
                // Collects device items that were attached to a parent, for activation once
                // linking is finished.
                List<HierarchyTreeItem> models = new List<HierarchyTreeItem>();

                for (var i = 0; i < _resourceGroupsFlat.Count; i++)
                {
                    IHierarchyTreeItem item = null;
                    var model = _resourceGroupsFlat[i];

                    // Second pass: groups are reused from dict and other entries are created now.
                    // GetObject returns null for a device missing from ResourceStreamModels, and
                    // that entry is dropped.
                    if (dict.TryGetValue(model.Id, out item) == false)
                    {
                        if (model.Type != ResourceType.ResourceGroup || model.Id != ungroupId)
                            item = GetObject(model);
                    }

                    if (item != null)
                    {
                        // An item is attached only when its parent is a known group other than
                        // UNGROUPED. Children keep the order of the fetched list. Example: a
                        // device whose ParentId is the UNGROUPED id is created but never added to
                        // any Items list.
                        if (model.ParentId != null && model.ParentId != ungroupId && dict.ContainsKey(model.ParentId))
                        {
                            var parent = dict[model.ParentId] as HierarchyTreeGroupItem;
                            if (parent != null)
                            {
                                parent.Items.Add(item);

                                item.Parent = parent;
                                if (model.Type != ResourceType.ResourceGroup && item is HierarchyTreeItem treeItem)
                                    models.Add(treeItem);
                            }
                        }
                    }
                }

                // Runs only after the loop above has set every Parent link.
                models.ForEach(m => m.ActivateChain());
                // Ensure Root is not null
                if (_root == null)
                {
                    // If no parentless group was found, an empty unnamed group is created as the
                    // root so the code below always has one.
                    var rootGroup = new GroupHierarchyModel
                    {
                        Type = ResourceType.ResourceGroup,
                    };
                    _root = GetObject(rootGroup) as HierarchyTreeGroupItem;
                }
                if (_root != null)
                {
                    // Top-level groups are marked valid and expanded, while the root itself takes
                    // the state stored by the expand and collapse commands.
                    foreach (IHierarchyTreeItem parent in _root.Items)
                    {
                        if (parent is HierarchyTreeGroupItem i)
                        {
                            i.IsValid = true;
                            i.IsExpanded = true;
                        }
                    }
                    _root.Load();
                    // Restore expansion state from the last action
                    _root.IsExpanded = IsGroupsTreeviewExpanded;
                }
                // Restore load change status registration to prevent register/unregister
                RegisterObject(_root, false);
                // _root was set through the field, so the binding is notified explicitly. Unload
                // detaches this CollectionChanged handler again.
                RaisePropertyChanged(nameof(Root));
                Root.Items.CollectionChanged += GroupList_CollectionChanged;
                // A second CanExecute refresh runs 300 ms later on a pool thread.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(300);
                    DeleteSelectedCommand.RaiseCanExecuteChanged();
                });
                RegisterSelectionChanged();
                ShowGlobalSpinner = false;
            }
            catch (Exception)
            {
                // Any failure, including a failed fetch, only hides the spinner; nothing is
                // rethrown or logged.
                ShowGlobalSpinner = false;
            }
        }

        /// <summary>
        /// Groups always get an item. Devices get one only when a model with the same id is in
        /// ResourceStreamModels, and null otherwise. Both kinds copy the current Tag and the
        /// entry's Order.
        /// </summary>
        private IHierarchyTreeItem GetObject(GroupHierarchyModel flat)
        {
            if (flat.Type == ResourceType.ResourceGroup)
            {
                return new HierarchyTreeGroupItem(flat, _resourceService, _groupHierarchyConfigService, _systemLogger, _resourceVmFactory)
                {
                    Tag = Tag,
                    Name = flat.Name,
                    Order = flat.Order,
                };
            }

            var devices = _resourceService.ResourceStreamModels;
            var device = devices?.FirstOrDefault(v => v.Id == flat.Id);

            if (device == null)
                return null;

            return new HierarchyTreeItem(flat, device, _systemLogger, _resourceVmFactory)
            {
                Tag = Tag,
                Order = flat.Order,
            };
        }

        /// <summary>
        /// Only IsSelected changes re-evaluate the delete command; other property changes are
        /// ignored.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HierarchyTreeItem.IsSelected))
            {
                DeleteSelectedCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Walks the whole tree, removing and then re-adding the handler on each item, so repeated
        /// calls leave one subscription per item. Only items present at the time of the call are
        /// hooked. Group children are visited even when the group itself is not a BaseTreeItem.
        /// </summary>
        private void RegisterSelectionChanged()
        {
            void SubscribeItemSelectionChangedEvent(ObservableCollection<IHierarchyTreeItem> items)
            {
                if (items == null || items.Count == 0)
                    return;
                foreach (var item in items)
                {
                    if (item is BaseTreeItem i)
                        i.PropertyChanged += Item_PropertyChanged;
                    if (item is HierarchyTreeGroupItem g)
                        SubscribeItemSelectionChangedEvent(g.Items);
                }
            }

            void UnsubscribeItemSelectionChangedEvent(ObservableCollection<IHierarchyTreeItem> items)
            {
                if (items == null || items.Count == 0)
                    return;
                foreach (var item in items)
                {
                    if (item is BaseTreeItem i)
                        i.PropertyChanged -= Item_PropertyChanged;
                    if (item is HierarchyTreeGroupItem g)
                        UnsubscribeItemSelectionChangedEvent(g.Items);
                }
            }

            if (_root is not null)
            {
                Root.PropertyChanged -= Item_PropertyChanged;
                UnsubscribeItemSelectionChangedEvent(Root.Items);
                Root.PropertyChanged += Item_PropertyChanged;
                SubscribeItemSelectionChangedEvent(Root.Items);
            }
        }

        /// <summary>
        /// Detaches the collection handler and disposes each top-level child, working on a copy of
        /// Items, then disposes the root. No change notification is raised here for Root.
        /// </summary>
        private void Unload()
        {
            if (Root != null)
            {
                if (Root.Items != null)
                {
                    Root.Items.CollectionChanged -= GroupList_CollectionChanged;
                    Root.Items?.ToList()?.ForEach(v => v?.Dispose());
                }
                _root.Dispose();
            }
            _root = null;
        }

        #endregion Methods

        #region Commands

        /// <summary>
        /// Stored expansion state that Load applies to the root after each rebuild.
        /// </summary>
        public bool IsGroupsTreeviewExpanded
        {
            get => _isGroupsTreeviewExpanded;
            set => SetProperty(ref _isGroupsTreeviewExpanded, value);
        }

        public ResourceTreeItem SelectedTreeItem
        {
            get => _selectedTreeItem;

            set => SetProperty(ref _selectedTreeItem, value);
        }

        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }

        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// The commands are created on first access and then cached.
        /// </summary>
        public ICommand CollapseAllCommand => _collapseAllCommand ??= new DelegateCommand(ExecuteCollapseAllCommand);

        public DelegateCommand DeleteSelectedCommand => _deleteSelectedCommand ??= new DelegateCommand(ExecuteDeleteSelectedCommand, CanExecuteDeleteSelected);

        public ICommand ExpandAllCommand => _expandAllCommand ??= new DelegateCommand(ExecuteExpandAllCommand);

        /// <summary>
        /// Set only from within the assembly. It gates both stream-triggered reloads, and Cleanup
        /// clears it.
        /// </summary>
        public bool IsLoaded { get; internal set; }

        public ICommand SaveCommand { get; set; }

        private bool CanExecuteDeleteSelected()
        {
            // Visits every node without stopping early. Example: root unselected and one
            // grandchild selected gives true through the nested call.
            bool AnySelected(ObservableCollection<IHierarchyTreeItem> items)
            {
                var result = false;
                foreach (var child in items)
                {
                    if (child.IsSelected)
                        result = true;
                    if (child is HierarchyTreeGroupItem g)
                        result |= AnySelected(g.Items);
                }
                return result;
            }
            // Templates (treeview) can receive Tag objects they do not understand (so they do not set IsSelected),
            // clicking them selects the treeview, that is, the Root. If Root is selected, we can delete anything.
            return Root?.IsSelected ?? false
                ? true
                : Root?.Items != null &&
                AnySelected(Root.Items);
        }

        /// <summary>
        /// The first assignment is overwritten right away. The net result is a collapsed Root with
        /// false stored for the next Load.
        /// </summary>
        private void ExecuteCollapseAllCommand()
        {
            if (Root != null)
            {
                IsGroupsTreeviewExpanded = Root.Items.Any(r => r.IsExpanded);
                Root.IsExpanded = IsGroupsTreeviewExpanded = false;
            }
        }

        /// <summary>
        /// The dialog is shown only when Root has children. OK hides it, then walks a snapshot of
        /// the top-level items and deletes the selected ones. Root itself is never passed to
        /// Delete.
        /// </summary>
        private void ExecuteDeleteSelectedCommand()
        {
            if (Root?.Items?.Any() ?? false)
            {
                _confirmationDialog.Content = new AlertVm { Content = _localeService.GetLocaleString("_confirmDelete_") };
                _confirmationDialog.Header = "delete_btn";
                _confirmationDialog.OkCaptionKey = "Yes";
                _confirmationDialog.CancelCaptionKey = "No";
                _confirmationDialog.OkCommand = new DelegateCommand(() =>
                {
                    HideDialog(_confirmationDialog);
                    RecursiveDelete(Root.Items.ToList());
                });
                ShowDialog(_confirmationDialog);
            }
        }

        /// <summary>
        /// As with collapse, the outcome is an expanded Root with true stored for the next Load.
        /// </summary>
        private void ExecuteExpandAllCommand()
        {
            if (Root != null)
            {
                IsGroupsTreeviewExpanded = Root.Items.Any(r => r.IsExpanded == false);
                Root.IsExpanded = IsGroupsTreeviewExpanded = true;
            }
        }

        /// <summary>
        /// Adding or removing top-level items changes what can be deleted, so CanExecute is
        /// refreshed.
        /// </summary>
        private void GroupList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DeleteSelectedCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Deletes the selected items at this level first; the selection is copied with ToList
        /// before any Delete runs. It then descends into every group except those whose
        /// OperationType is Merge. The list passed in is already a copy, so groups deleted above
        /// are still visited.
        /// </summary>
        private void RecursiveDelete(List<IHierarchyTreeItem> items)
        {
            if (items == null ? true : !items.Any())
                return;

            foreach (var item in items.Where(r => r.IsSelected).ToList())
            {
                item.Delete();
            }

            foreach (var item in items.Where(t => t is HierarchyTreeGroupItem i && i.OperationType != GroupOperationType.Merge))
            {
                RecursiveDelete((item as HierarchyTreeGroupItem).Items.ToList());
            }
        }

        #endregion Commands
    }
}

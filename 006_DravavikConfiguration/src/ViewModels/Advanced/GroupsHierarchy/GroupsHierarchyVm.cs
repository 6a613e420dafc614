/*
 * Builds and keeps up an editable tree of resource groups and resources. The constructor
 * subscribes to the resource stream and caches the latest resource list. Load fetches the flat
 * group list, disposes the old tree and rebuilds the parent links, deferring itself until
 * resources arrive if none are cached. After a rebuild it hooks each item's PropertyChanged and
 * the root's collection, so the delete command's enabled state follows selection. Delete asks for
 * confirmation in a dialog, then walks the tree deleting selected items, and Dispose ends the
 * stream subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;

public class GroupsHierarchyVm : ChangeNotifier
{
    private readonly ISystemLogger _systemLogger;
    private readonly IResourceService _resourceService;
    private readonly IResourceVmFactory _resourceVmFactory;
    private readonly IGroupsHierarchyConfigService _groupHierarchyConfigService;
    /// <summary>
    /// Subscription to the resource stream, ended in Dispose.
    /// </summary>
    private IDisposable _disposable;
    /// <summary>
    /// Flat list from the last successful fetch. IsNewlyAdded checks ids against it.
    /// </summary>
    private List<GroupHierarchyModel> _resourceGroupsFlat;
    /// <summary>
    /// Latest resources from the stream. GetObject looks up non-group entries here, and Load defers
    /// while it is null.
    /// </summary>
    private List<ResourceModel> _resourceModels;    
    protected DialogVm _confirmationDialog;
    /// <summary>
    /// Set when Load ran before any resources arrived. The next stream value then reruns Load, but
    /// only while IsLoaded is true.
    /// </summary>
    private bool _loadRequested;
    private HierarchyTreeGroupItem _root;
    private object _tag;
    private ResourceTreeItem _selectedTreeItem;
    private bool _isGroupsTreeviewExpanded = true;
    private bool _showGlobalSpinner;
    private ICommand _collapseAllCommand;
    private ICommand _expandAllCommand;
    private DelegateCommand _deleteSelectedCommand;

    public GroupsHierarchyVm(ISystemLogger systemLogger, IResourceService resourceService, IGroupsHierarchyConfigService groupHierarchyConfigService, IResourceVmFactory resourceVmFactory)
    {
        _systemLogger = systemLogger;
        _resourceVmFactory = resourceVmFactory;
        TrackErrors = true;
        _resourceService = resourceService;
        _groupHierarchyConfigService = groupHierarchyConfigService;

        // Each emission replaces the cached resources. The flag is cleared before reloading, so
        // later emissions do not reload again unless Load defers once more.
        _disposable = _resourceService.ResourceStream.Subscribe(v =>
        {
            _resourceModels = v;
            if (IsLoaded && _resourceModels != null && _loadRequested)
            {
                _loadRequested = false;
                Load(suppressSpinner: false);
            }
        });

        // One dialog instance serves every confirmation. Cancel only hides it, and
        // ExecuteDeleteSelectedCommand replaces its OK command each time it is shown.
        _confirmationDialog = new DialogVm
        {
            Margin = new System.Windows.Thickness(0, 150, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            CancelCommand = new DelegateCommand(() => HideDialog(_confirmationDialog))
        };
    }

    /// <summary>
    /// Setting IsLoaded to false also stops a pending deferred load from firing when the next
    /// resources arrive.
    /// </summary>
    public void Cleanup()
    {
        Unload();

        IsLoaded = false;

        ClearRegistries();
        ResetChangeStatus();
    }

    public HierarchyTreeGroupItem Root
    {
        get { return _root; }
        set { SetProperty(ref _root, value); }
    }

    public async Task Load(bool suppressSpinner)
    {
        // Guard against running twice: while a visible load is in progress, a second call returns
        // at once. A load with suppressSpinner true leaves the spinner off, so it does not block
        // other calls.
        if (ShowGlobalSpinner)
        {
            return;
        }

        ClearRegistries();
        ResetChangeStatus();

        ShowGlobalSpinner = !suppressSpinner;

        _resourceGroupsFlat = await _groupHierarchyConfigService.GetResourceGroupsFlatTree();

        // If the service returns null, the previous tree stays as it is and the spinner is
        // cleared.
        if (_resourceGroupsFlat == null)
        {
            ShowGlobalSpinner = false;
            return;
        }

        // From here on the tree is always rebuilt from scratch, because Unload disposes the
        // current root and its direct children and sets _root to null.
        RegisterObject(Root, true);
        Unload();

        // Resource items cannot be built without resources, so the load is marked pending for the
        // stream handler to rerun. Root is already null here, because Unload has run.
        if (_resourceModels == null)
        {
            _loadRequested = true;
            ShowGlobalSpinner = false;
            return;
        }

        // First pass builds group items only, keyed by id. The group named UNGROUPED is skipped
        // and its id remembered. A group with no parent becomes the root, and if several have no
        // parent the last one in the list wins.
        Guid? ungroupId = null;
        var dict = new Dictionary<Guid?, IHierarchyTreeItem>();

        _resourceGroupsFlat.ForEach(v =>
        {
            if (v.Type == ResourceType.ResourceGroup)
            {
                if (v.Name == "UNGROUPED")
                {
                    ungroupId = v.Id;
                    return;
                }

                var item = GetObject(v);
                if (item != null)
                {
                    dict.Add(v.Id, item);
                    if (v.ParentId == null)
                    {
                        _root = item as HierarchyTreeGroupItem;
                    }
                }
            }
        });

        // Second pass over every entry. Groups reuse their first-pass item; other entries get a
        // new item from GetObject, or null if no cached resource matches. An item is attached only
        // when its parent is a known group other than UNGROUPED. For example, a camera whose
        // parent is group G1 goes into G1's Items with Parent set to G1. A camera under the
        // UNGROUPED id is built but left out of the tree. Children are added in flat-list order.
        foreach (var rgm in _resourceGroupsFlat)
        {
            if (!dict.TryGetValue(rgm.Id, out var item) && (rgm.Type != ResourceType.ResourceGroup || (rgm.Type == ResourceType.ResourceGroup && rgm.Id != ungroupId)))
            {
                item = GetObject(rgm);
            }

            if (item != null)
            {
                if (rgm.ParentId != null && rgm.ParentId != ungroupId && dict.ContainsKey(rgm.ParentId))
                {
                    if (dict[rgm.ParentId] is HierarchyTreeGroupItem parent)
                    {
                        parent.Items.Add(item);
                        item.Parent = parent;
                    }
                }
            }
        }

        if (_root == null)
        {
            // In some cases GroupsHierarchy might me corrupted, so we use default one
            var grp = new GroupHierarchyModel { Type = ResourceType.ResourceGroup };
            _root = GetObject(grp) as HierarchyTreeGroupItem;
        }

        if (_root != null)
        {
            _root.Load();
            // The rebuilt root takes the last expand or collapse state kept in
            // IsGroupsTreeviewExpanded.
            _root.IsExpanded = IsGroupsTreeviewExpanded;
        }

        RegisterObject(_root, false);
        // _root was assigned through the field, not SetProperty, so the change notice for Root is
        // raised by hand.
        RaisePropertyChanged(nameof(Root));
        // Only the root's direct collection is watched here. Selection deeper in the tree is
        // tracked through the PropertyChanged hooks in RegisterSelectionChanged.
        Root.Items.CollectionChanged += GroupList_CollectionChanged;

        // need to delay for 300 ms to allow binding to pick up new items
        _ = Task.Run(async () =>
        {
            await Task.Delay(300);
            DeleteSelectedCommand.RaiseCanExecuteChanged();
        });

        // Hooks are attached only after the tree is fully linked, so the recursive walk reaches
        // every nested item.
        RegisterSelectionChanged();

        ShowGlobalSpinner = false;
    }

    /// <summary>
    /// Walks the tree recursively and hooks PropertyChanged on each BaseTreeItem, so selection
    /// changes refresh the delete command. Each handler is removed before it is added, so calling
    /// this again on the same tree does not attach it twice.
    /// </summary>
    private void RegisterSelectionChanged()
    {
        void SubscribeItemSelectionChangedEvent(ObservableCollection<IHierarchyTreeItem> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item is BaseTreeItem b)
                {
                    b.PropertyChanged += Item_PropertyChanged;
                }

                if (item is HierarchyTreeGroupItem group)
                {
                    SubscribeItemSelectionChangedEvent(group.Items);
                }
            }
        }

        void UnsubscribeItemSelectionChangedEvent(ObservableCollection<IHierarchyTreeItem> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            foreach (var item in items)
            {
                if (item is BaseTreeItem b)
                {
                    b.PropertyChanged -= Item_PropertyChanged;
                }

                if (item is HierarchyTreeGroupItem group)
                {
                    UnsubscribeItemSelectionChangedEvent(group.Items);
                }
            }
        }

        if (_root != null)
        {
            Root.PropertyChanged -= Item_PropertyChanged;
            UnsubscribeItemSelectionChangedEvent(Root.Items);
            Root.PropertyChanged += Item_PropertyChanged;
            SubscribeItemSelectionChangedEvent(Root.Items);
        }
    }

    private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only changes to IsSelected refresh the command; other property notices are ignored.
        if (e.PropertyName == nameof(BaseTreeItem.IsSelected))
        {
            DeleteSelectedCommand.RaiseCanExecuteChanged();
        }
    }
    
    /// <summary>
    /// Groups always get an item. Other entries get one only if a cached resource has the same id;
    /// otherwise this returns null and the caller skips the entry. Needs _resourceModels to be
    /// non-null, which Load checks first. Tag is copied in at creation, so a later change to Tag
    /// does not reach existing items.
    /// </summary>
    private IHierarchyTreeItem GetObject(GroupHierarchyModel flat)
    {
        if (flat.Type == ResourceType.ResourceGroup)
        {
            return new HierarchyTreeGroupItem(flat, _resourceService, _groupHierarchyConfigService, _systemLogger, _resourceVmFactory)
            {
                Tag = Tag,
                Name = flat.Name,
                Order = flat.Order
            };
        }

        var item = _resourceModels.FirstOrDefault(v => v.Id == flat.Id);

        if (item == null)
        {
            return null;
        }

        return new HierarchyTreeItem(flat, item, _systemLogger, _resourceVmFactory)
        {
            Tag = Tag,
            Order = flat.Order
        };
    }

    /// <summary>
    /// True when no entry from the last fetch has this id. Needs a Load that has fetched a non-null
    /// flat list.
    /// </summary>
    public bool IsNewlyAdded(GroupHierarchyModelBase rgm)
    {
        return _resourceGroupsFlat.Any(tgf => tgf.Id == rgm.Id) == false;
    }

    public object Tag
    {
        get { return _tag; }
        set { SetProperty(ref _tag, value); }
    }

    /// <summary>
    /// Stops the cached resources from being updated. The tree itself is disposed through Cleanup
    /// or the next Load.
    /// </summary>
    public override void Dispose()
    {
        _disposable?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Detaches the collection handler, disposes each top-level child, then disposes the root. The
    /// children are copied to a list first, so the loop does not walk a collection that disposing
    /// might change.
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

        _root = null; // will be recreated by Load()
    }

    public ResourceTreeItem SelectedTreeItem
    {
        get { return _selectedTreeItem; }
        set { SetProperty(ref _selectedTreeItem, value); }
    }

    public bool ShowGlobalSpinner
    {
        get { return _showGlobalSpinner; }
        set { SetProperty(ref _showGlobalSpinner, value); }
    }

    public bool IsGroupsTreeviewExpanded
    {
        get { return _isGroupsTreeviewExpanded; }
        set { SetProperty(ref _isGroupsTreeviewExpanded, value); }
    }

    /// <summary>
    /// Each command is created on first access and then cached in its field.
    /// </summary>
    public ICommand CollapseAllCommand
    {
        get { return _collapseAllCommand ?? (_collapseAllCommand = new DelegateCommand(ExecuteCollapseAllCommand)); }
    }

    public ICommand ExpandAllCommand
    {
        get { return _expandAllCommand ?? (_expandAllCommand = new DelegateCommand(ExecuteExpandAllCommand)); }
    }

    public DelegateCommand DeleteSelectedCommand
    {
        get { return _deleteSelectedCommand ?? (_deleteSelectedCommand = new DelegateCommand(ExecuteDeleteSelectedCommand, CanExecuteDeleteSelected)); }
    }

    public ICommand CancelCommand { get; set; }

    public ICommand SaveCommand { get; set; }

    /// <summary>
    /// Set only from within this assembly. The stream handler reloads a deferred load only while
    /// this is true.
    /// </summary>
    public bool IsLoaded { get; internal set; }

    private void GroupList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        DeleteSelectedCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Collapses only the root item and records the collapsed state, which the next Load applies to
    /// the rebuilt root.
    /// </summary>
    private void ExecuteCollapseAllCommand()
    {
        if (Root != null) // will be null if no resources at the beginning
        {
            IsGroupsTreeviewExpanded = Root.Items.Any(r => r.IsExpanded);
            Root.IsExpanded = IsGroupsTreeviewExpanded = false;
        }
    }

    /// <summary>
    /// Expands only the root item and records the expanded state for the next Load.
    /// </summary>
    private void ExecuteExpandAllCommand()
    {
        if (Root != null) // will be null if no resources at the beginning
        {
            IsGroupsTreeviewExpanded = Root.Items.Any(r => r.IsExpanded == false);
            Root.IsExpanded = IsGroupsTreeviewExpanded = true;
        }
    }

    /// <summary>
    /// Enabled when the root or any item at any depth is selected. For example, a root whose group
    /// A holds a selected camera returns true by recursing into A.
    /// </summary>
    private bool CanExecuteDeleteSelected()
    {
        bool AnySelected(ObservableCollection<IHierarchyTreeItem> items)
        {
            var any = false;
            foreach (var item in items)
            {
                if (item.IsSelected)
                {
                    any = true;
                }

                if (item is HierarchyTreeGroupItem group)
                {
                    any |= AnySelected(group.Items); // need an 'any' flag, because || operator does not check left-to-right if first is true
                }
            }

            return any;
        }

        if (Root?.IsSelected == true)
        {
            return true;
        }

        return Root?.Items != null && AnySelected(Root.Items);
    }

    /// <summary>
    /// Asks only when the root has children. The delete runs after OK, on a snapshot of Root.Items
    /// taken at that moment.
    /// </summary>
    private void ExecuteDeleteSelectedCommand()
    {
        if (Root?.Items?.Any() == true)
        {
            _confirmationDialog.Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("_confirmDelete_")
            };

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
    /// Deletes the selected items at this level first, then goes into each group whose operation
    /// type is not UNGROUP. Both loops work on snapshots, so Delete can change the collections
    /// safely. A selected group is deleted and still searched, because the second loop does not
    /// check selection.
    /// </summary>
    private void RecursiveDelete(List<IHierarchyTreeItem> items)
    {
        if (items == null || items.Any() == false)
        {
            return;
        }

        // delete views and groups
        foreach (var item in items.Where(r => r.IsSelected).ToList())
        {
            item.Delete();
        }

        // recursion for groups
        foreach (var group in items.Where(t => t is HierarchyTreeGroupItem group && group.OperationType != GroupOperationType.UNGROUP).Cast<HierarchyTreeGroupItem>())
        {
            RecursiveDelete(group.Items.ToList());
        }
    }
}

/*
 * Acts as the view model for one group node in an editable groups hierarchy tree. It keeps an
 * ordered list of child nodes (sub-groups and resource leaves) and handles drag-and-drop, adding
 * sub-groups, renaming and deleting, then turns the edits into a flat list of change records. A
 * drop command on a group is routed either to the group itself or to its parent's
 * ExecuteResourceDrop. That method reorders or moves an existing node, or builds new children
 * through ExecuteAdd and GetObject, and AdjustIndexes then renumbers Order. Load must run first:
 * it filters and sorts children and records baselines that later edits are compared against.
 * GetModel then walks the tree recursively and gathers the change records.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HierarchyTreeGroupItem : BaseTreeItem
    {
        #region Fields

        private readonly IGroupsHierarchyConfigService _groupHierarchyConfigService;
        private readonly IResourceService _resourceService;
        private readonly IResourceVmFactory _resourceVmFactory;
        private readonly IDisposable? _subscription;
        private readonly ISystemLogger _systemLogger;
        private ICommand? _addSubGroupCommand;
        private ICommand? _cancelEditGroupNameCommand;
        /// <summary>
        /// Children removed through Detach. They are kept here so GetModel can still emit Delete
        /// records for them, and Load clears the list.
        /// </summary>
        private List<IHierarchyTreeItem>? _deletedItems = [];
        private ICommand? _editGroupNameCommand;
        private ObservableCollection<IHierarchyTreeItem>? _items = [];
        /// <summary>
        /// Deleted children whose records GetModel has already emitted. Repeated GetModel calls
        /// skip them until Load or Dispose clears this list.
        /// </summary>
        private List<IHierarchyTreeItem>? _inProcessList = [];
        private bool _isEditing;
        private ICommand? _resourceDropCommand;
        private ICommand? _saveGroupNameCommand;

        #endregion

        /// <summary>
        /// The services are stored mainly so GetObject can hand the same instances to every child
        /// it creates.
        /// </summary>
        public HierarchyTreeGroupItem(GroupHierarchyModel model,
            IResourceService resourceService,
            IGroupsHierarchyConfigService groupHierarchyConfigService,
            ISystemLogger systemLogger,
            IResourceVmFactory resourceVmFactory)
        {
            _resourceService = resourceService;
            _groupHierarchyConfigService = groupHierarchyConfigService;
            GroupHierarchyModel = model;
            _systemLogger = systemLogger;
            _resourceVmFactory = resourceVmFactory;
        }

        #region Properties

        /// <summary>
        /// Each command is created on first access and reused afterwards.
        /// </summary>
        public ICommand AddSubGroupCommand => _addSubGroupCommand ??= new DelegateCommand(ExecuteAddSubGroupCommand);

        public ICommand CancelEditGroupNameCommand =>
            _cancelEditGroupNameCommand ??= new DelegateCommand(ExecuteCancelEditGroupNameCommand);

        public ICommand EditGroupNameCommand => _editGroupNameCommand ??= new DelegateCommand(ExecuteEditGroupNameCommand);

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public ObservableCollection<IHierarchyTreeItem>? Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public ICommand ResourceDropCommand =>
            _resourceDropCommand ??= new DelegateCommand<DraggableResource>(ExecuteAddDropCommand,
                CanExecuteAddDropCommand);

        public ICommand SaveGroupNameCommand => _saveGroupNameCommand ??= new DelegateCommand(ExecuteSaveGroupNameCommand);

        #endregion

        #region Public

        /// <summary>
        /// Inserts without renumbering Order, so callers either set Order themselves or call
        /// AdjustIndexes afterwards.
        /// </summary>
        public void AddResource(IHierarchyTreeItem item, int index)
        {
            Items.Insert(index, item);
        }

        /// <summary>
        /// Detaches the node, then tells each child of a deleted group to delete itself. The loop
        /// runs over a copy, so the child collection may change during iteration.
        /// </summary>
        public void Delete(IHierarchyTreeItem item)
        {
            Detach(item);

            if (item is HierarchyTreeGroupItem hierarchyTreeGroupItem && hierarchyTreeGroupItem.Items.Any())
            {
                foreach (IHierarchyTreeItem hierarchyTreeItem in hierarchyTreeGroupItem.Items.ToList())
                {
                    hierarchyTreeItem.Delete();
                }
            }
        }

        /// <summary>
        /// Marks both the view node and its model as Delete and remembers the node for GetModel. It
        /// then closes the gap in sibling order: for A(0), B(1), C(2), detaching B leaves A(0),
        /// C(1).
        /// </summary>
        public void Detach(IHierarchyTreeItem item)
        {
            RegisterObject(item as ChangeNotifier, true);
            Items.Remove(item);
            item.GroupHierarchyModel.OperationType = GroupOperationType.Delete;
            item.OperationType = GroupOperationType.Delete;
            _deletedItems.Add(item);
            AdjustIndexes();
        }

        public override void Dispose()
        {
            _inProcessList.Clear();
            _subscription?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Here item is the sibling after which the dropped node is placed, and a null or absent
        /// item appends at the end. There are three cases. A tree node that already belongs to this
        /// group is reordered. A tree node from another group is moved here. Any other resource
        /// becomes new child nodes, unless a child with the same Id already exists.
        /// </summary>
        public void ExecuteResourceDrop(DraggableResource draggableResource, IHierarchyTreeItem item)
        {
            var monitoringResource = draggableResource?.MonitoringResource;

            if (!(monitoringResource is ResourceVm vm))
            {
                return;
            }

            if (vm is IConfigResource configResource)
            {
                if (configResource.MetaInfo is IHierarchyTreeItem treeItem)
                {
                    if (treeItem.Parent is not null &&
                        treeItem.Parent.GroupHierarchyModel.Id == GroupHierarchyModel.Id)
                    {
                        // The target index is looked up after removal. For A, B, C with A dropped
                        // onto C, removing A leaves B, C. C is then at 1, so A goes in at 2,
                        // giving B, C, A, and AdjustIndexes numbers them 0, 1, 2.
                        var sourceIndex = Items.IndexOf(treeItem);
                        Items.RemoveAt(sourceIndex);
                        var targetIndex = Items.IndexOf(item);
                        var insertIndex = targetIndex < 0 ? Items.Count : targetIndex + 1;
                        Items.Insert(insertIndex, treeItem);
                    }
                    else
                    {
                        // Detach stamps the node as Delete and puts it in the old parent's deleted
                        // list. Taking it out of that list and restoring any earlier operation
                        // type keeps the move from being reported as a deletion by the old parent.
                        var opType = treeItem.OperationType;
                        var oldParent = treeItem.Parent;
                        treeItem.Detach();
                        oldParent?._deletedItems?.Remove(treeItem);
                        if (opType is not null)
                        {
                            treeItem.OperationType = opType;
                            treeItem.GroupHierarchyModel.OperationType = opType;
                        }

                        var targetIndex = Items.IndexOf(item);
                        var insertIndex = targetIndex < 0 ? Items.Count : targetIndex + 1;
                        AddResource(treeItem, insertIndex);
                        treeItem.Order = insertIndex;
                        treeItem.Parent = this;
                    }

                    AdjustIndexes();
                    return;
                }
            }

            // This is reached for resources that are not tree nodes, or whose MetaInfo is not a
            // tree node.
            var targetIndex2 = Items.IndexOf(item);
            var insertIndex2 = targetIndex2 < 0 ? Items.Count : targetIndex2 + 1;

            IsExpanded = false;

            // Treats a resource as a duplicate when a child's model Id, converted to a string (an
            // empty Guid if none), equals the resource view model's Id.
            if (Items.FirstOrDefault(it => it.GroupHierarchyModel.Id.GetValueOrDefault().ToString() == vm.Id) is null)
            {
                ExecuteAdd(vm, insertIndex2);
                AdjustIndexes();
            }

            IsExpanded = true;
        }

        /// <summary>
        /// Produces a model already marked Add. A null id gets a fresh Guid, which is the path used
        /// for newly created groups.
        /// </summary>
        public GroupHierarchyModel GetAddGroupHierarchyModel(int index,
            string name,
            Guid? id,
            Guid? parentId,
            ResourceType resourceType)
        {
            return new GroupHierarchyModel
            {
                Order = index,
                Name = name,
                OperationType = GroupOperationType.Add,
                Id = id ?? Guid 
                    .NewGuid(),
                ParentId = parentId,
                Type = resourceType
            };
        }

        /// <summary>
        /// Collects, in order: this group's own record if it has an operation; records of deleted
        /// children, each forced to Delete; and every current child's records, recursively. An
        /// empty result is returned as null rather than an empty list.
        /// </summary>
        public override List<GroupHierarchyModelBase>? GetModel()
        {
            var list = new List<GroupHierarchyModelBase>();

            if (OperationType is not null)
            {
                list.Add(GetObjectModel());
            }

            foreach (IHierarchyTreeItem deletedItem in _deletedItems)
            {
                if (!_inProcessList.Contains(deletedItem))
                {
                    _inProcessList.Add(deletedItem);

                    // A deleted group's records include its whole subtree, so the forced Delete
                    // also covers descendants that carried Add or Move.
                    var deleted = deletedItem
                        .GetModel();
                    deleted?.ForEach(v => 
                        v.OperationType = GroupOperationType.Delete);

                    if (deleted is not null)
                    {
                        list.AddRange(deleted);
                    }
                }
            }

            foreach (IHierarchyTreeItem item in Items)
            {
                var model = item.GetModel();
                if (model is not null)
                {
                    list.AddRange(model);
                }
            }

            return !list.Any() ? null : list;
        }

        /// <summary>
        /// Resets the deletion bookkeeping and change registries. It keeps only valid children,
        /// sorted by Order (orders 2, 0, 1 come out as 0, 1, 2), then loads and registers each
        /// child before the base load.
        /// </summary>
        public override void Load()
        {
            _inProcessList.Clear();
            _deletedItems.Clear();
            ClearRegistries();
            Items = new ObservableCollection<IHierarchyTreeItem>(Items.Where(v => v.IsValid)
                .OrderBy(i => i.Order)
                .ToList());
            // Keeps a Name already set, such as one given when the group was created, and
            // otherwise takes the stored model name.
            Name ??= GroupHierarchyModel.Name;
            RegisterProp();
            foreach (IHierarchyTreeItem item in Items)
            {
                item.Load();
                RegisterObject(item as ChangeNotifier, false);
            }

            base.Load();
        }

        #endregion

        #region Protected

        /// <summary>
        /// Deletion waits for the confirmation dialog instead of acting immediately.
        /// </summary>
        protected override void ExecuteDeleteCommand()
        {
            ShowDialog(_deleteConfirmationDialog);
        }

        /// <summary>
        /// Combines the name with the children's hashes joined by "_". For example, name "G" with
        /// children hashes "a" and "b" gives "Ga_b", so a rename or any child change alters the
        /// hash.
        /// </summary>
        protected override string GetHashString()
        {
            return Name + string.Join("_",
                Items.Select(v => v.HashString)
                    .ToArray());
        }

        #endregion

        #region Private

        /// <summary>
        /// Makes each child's Order equal its position, which is the order later written into the
        /// change records.
        /// </summary>
        private void AdjustIndexes()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                Items[i]
                    .Order = i;
            }
        }

        /// <summary>
        /// Refuses a drop whose dragged node is this group or any of its ancestors, since that
        /// would put a group inside itself. For example, dragging G onto a sub-group of G: the walk
        /// up from the sub-group reaches G, so the drop is refused. Drops are also refused while
        /// this group's name is being edited.
        /// </summary>
        private bool CanExecuteAddDropCommand(DraggableResource draggableResource)
        {
            var isForbidden = false;
            object? forbiddenObject = (draggableResource?.MonitoringResource as IConfigResource)?.MetaInfo;
            HierarchyTreeGroupItem current = this;

            while (current is not null)
            {
                if (ReferenceEquals(current, forbiddenObject))
                {
                    isForbidden = true;
                    break;
                }

                current = current.Parent;
            }

            return !isForbidden
                   && draggableResource?.MonitoringResource is IConfigResource
                   && !IsEditing;
        }

        /// <summary>
        /// A group container supplies its existing tree node. A container with no display name adds
        /// each of its resources directly to this group. A named container becomes a new sub-group
        /// that holds its resources. Anything else becomes a single resource leaf.
        /// </summary>
        private void ExecuteAdd(ResourceVm t, int i)
        {
            switch (t)
            {
                case GroupContainerVm containerVm:
                    IHierarchyTreeItem model = containerVm.Item;
                    model.Order = i;
                    model.Parent = this;
                    AddResource(model, i);
                    break;
                case ConfigTreeResourceContainerVm containerVm when string.IsNullOrWhiteSpace(containerVm.DisplayName):
                    // Every resource is inserted at the same index i, so later ones end up before
                    // earlier ones. With R1, R2 and i = 3, the result is R2 at 3 and R1 at 4, and
                    // the caller's AdjustIndexes fixes the orders.
                    foreach (var resource in containerVm.Resources)
                    {
                        GroupHierarchyModel addModel = GetAddGroupHierarchyModel(i,
                            resource.Name,
                            resource.ResourceModel.Id,
                            GroupHierarchyModel.Id,
                            resource.ResourceModel.ResourceType);

                        model = GetObject(addModel);
                        model.OperationType = GroupOperationType.Add;
                        model.Parent = this;
                        AddResource(model, i);
                    }

                    break;
                // Inside the new sub-group the resources are appended with orders 0, 1, 2 and so
                // on. Their models point at the sub-group's Id as ParentId.
                case ConfigTreeResourceContainerVm containerVm:
                {
                    GroupHierarchyModel groupHierarchyModel = GetAddGroupHierarchyModel(i,
                        containerVm.DisplayName,
                        null,
                        GroupHierarchyModel.Id,
                        ResourceType.ResourceGroup);

                    HierarchyTreeGroupItem? treeItem =
                        GetObject(groupHierarchyModel) as HierarchyTreeGroupItem;
                    treeItem.Parent = this;
                    treeItem.OperationType = GroupOperationType.Add;
                    treeItem.IsEditing = false;
                    treeItem.Name = groupHierarchyModel.Name;
                    treeItem.Order = i;
                    AddResource(treeItem, i);
                    IsExpanded = true;
                    var j = 0;
                    foreach (var addResource in containerVm.Resources)
                    {
                        GroupHierarchyModel addModel = GetAddGroupHierarchyModel(j,
                            addResource.Name,
                            addResource.ResourceModel.Id,
                            treeItem.GroupHierarchyModel.Id,
                            addResource.ResourceModel.ResourceType);

                        IHierarchyTreeItem subTreeItem = GetObject(addModel);
                        subTreeItem.OperationType = GroupOperationType.Add;
                        subTreeItem.Parent = treeItem;
                        treeItem.Items.Insert(j, subTreeItem);
                        j++;
                    }

                    break;
                }
                default:
                {
                    GroupHierarchyModel groupHierarchyModel = GetAddGroupHierarchyModel(i,
                        t.Name,
                        t.ResourceModel.Id,
                        GroupHierarchyModel.Id, t.ResourceModel.ResourceType);

                    model = GetObject(groupHierarchyModel);
                    model.OperationType = GroupOperationType.Add;
                    model.Order = i;
                    model.Parent = this;
                    AddResource(model, i);
                    break;
                }
            }
        }

        /// <summary>
        /// A root group, or a drag tagged "Self", takes the drop itself and appends it at the end.
        /// Otherwise the parent handles the drop, so the node lands right after this group among
        /// its siblings.
        /// </summary>
        private void ExecuteAddDropCommand(DraggableResource draggableResource)
        {
            if (Parent is null || Equals(draggableResource.MetaInfo, "Self"))
            {
                ExecuteResourceDrop(draggableResource, null);
                return;
            }

            Parent.ExecuteResourceDrop(draggableResource, this);
        }

        /// <summary>
        /// The new group's Order is the child count before insertion, so it is appended last. For
        /// example, with three children it gets Order 3.
        /// </summary>
        private void ExecuteAddSubGroupCommand()
        {
            var index = Items.Count;
            GroupHierarchyModel model = GetAddGroupHierarchyModel(index,
                "Group",
                null,
                GroupHierarchyModel.Id,
                ResourceType.ResourceGroup);

            HierarchyTreeGroupItem? treeItem =
                GetObject(model) as HierarchyTreeGroupItem;
            treeItem.Parent = this;
            treeItem.OperationType = GroupOperationType.Add;
            treeItem.IsEditing = false;
            treeItem.Name = model.Name;
            treeItem.Order = index;
            AddResource(treeItem, index);
            IsExpanded = true;
        }

        /// <summary>
        /// Discards the edit by restoring both names from the stored model.
        /// </summary>
        private void ExecuteCancelEditGroupNameCommand()
        {
            IsEditing = false;
            Name = GroupHierarchyModel.Name;
            DisplayName = Name;
        }

        private void ExecuteEditGroupNameCommand()
        {
            IsEditing = true;
            Name = GroupHierarchyModel.Name;
        }

        /// <summary>
        /// DisplayName holds the edited text. It is written to the model and to Name, but the group
        /// is marked Update only when its model has no pending operation, so an Add or Move state
        /// is kept.
        /// </summary>
        private void ExecuteSaveGroupNameCommand()
        {
            IsEditing = false;
            GroupHierarchyModel.Name = DisplayName;
            Name = DisplayName;
            var opType = GroupHierarchyModel.OperationType;

            if (!(opType is GroupOperationType.Add or GroupOperationType.Move or GroupOperationType.AddAndMove) &&
                GroupHierarchyModel.OperationType is null)
            {
                GroupHierarchyModel.OperationType = GroupOperationType.Update;
                OperationType = GroupOperationType.Update;
            }
        }

        /// <summary>
        /// Group models become new group nodes that share this node's services and Tag. Other
        /// models are matched by Id against the resource service's stream models, and null is
        /// returned when there is no match.
        /// </summary>
        private IHierarchyTreeItem GetObject(GroupHierarchyModel flat)
        {
            if (flat.Type == ResourceType.ResourceGroup)
            {
                return new HierarchyTreeGroupItem(flat, _resourceService, _groupHierarchyConfigService, _systemLogger, _resourceVmFactory)
                {
                    Tag = Tag
                };
            }

            ResourceModel? resourceModel =
                _resourceService.ResourceStreamModels?.FirstOrDefault(v => v.Id == flat.Id);

            if (resourceModel == null)
            {
                return null;
            }

            return new HierarchyTreeItem(flat, resourceModel, _systemLogger, _resourceVmFactory)
            {
                Tag = Tag
            };
        }

        /// <summary>
        /// Captures the current Parent, Order and model operation type as baselines for the change
        /// checks. A changed Parent always sets AddAndMove. A changed Order sets Move only when no
        /// operation is pending yet.
        /// </summary>
        private void RegisterProp()
        {
            HierarchyTreeGroupItem parent = Parent;
            RegisterProp(nameof(Parent),
                () =>
                {
                    if (!ReferenceEquals(parent, Parent))
                    {
                        OperationType = GroupOperationType.AddAndMove;

                        return true;
                    }

                    return false;
                });

            var order = Order;
            RegisterProp(nameof(Order),
                () =>
                {
                    if (order != Order)
                    {
                        OperationType ??= GroupOperationType.Move;

                        return true;
                    }

                    return false;
                });
            RegisterProp(nameof(Name), () => GroupHierarchyModel.Name != Name);
            var opType = GroupHierarchyModel.OperationType;
            RegisterProp(nameof(OperationType), () => GroupHierarchyModel.OperationType != opType);
            RegisterPassiveItemCollection(Items, true);
            RegisterPassiveItemCollection(Items, false);
        }

        #endregion
    }
}

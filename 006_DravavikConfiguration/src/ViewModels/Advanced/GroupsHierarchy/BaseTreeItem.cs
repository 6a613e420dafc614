using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Advanced.Rules;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy
{
    /// <summary>
    /// Shared part of the group hierarchy's nodes (HierarchyTreeGroupItem, HierarchyTreeItem): the node's
    /// state, its pending operation and the delete confirmation. Delete asks first; Yes removes the node from
    /// its parent group.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseTreeItem : ChangeNotifier, IHierarchyTreeItem
    {
        protected DialogVm _deleteConfirmationDialog;
        private ICommand _deleteCommand;
        private IDropTarget _dropHandler;
        private string _displayName;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isValid;
        private string _name;
        private GroupOperationType? _operationType;
        private int _order;
        private HierarchyTreeGroupItem _parent;

        /// <summary>
        /// The confirmation is built on first use; its Yes removes the node from its parent group.
        /// </summary>
        public ICommand DeleteCommand => _deleteCommand ??= new DelegateCommand(() =>
        {
            _deleteConfirmationDialog ??= BuildDeleteConfirmationDialog();
            ExecuteDeleteCommand();
        });

        /// <summary>
        /// The node's drop target (GongSolutions DragDrop.DropHandler): a dragged resource-tree item, tree node or
        /// DraggableResource goes to the node's ResourceDropCommand as a DraggableResource, whose MetaInfo names
        /// the dragged node when it is moved within the tree.
        /// </summary>
        public IDropTarget DropHandler => _dropHandler ??= new DropHandler(
            info => info.Effects = ResourceDropCommand(info.Data, out var resource) is { } command && resource is not null
                                   && command.CanExecute(resource)
                ? DragDropEffects.Move
                : DragDropEffects.None,
            info =>
            {
                ICommand command = ResourceDropCommand(info.Data, out var resource);
                if (resource is not null && command.CanExecute(resource))
                {
                    // A drop on the middle of a group's row puts the item into that group.
                    if (info.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                        resource.MetaInfo = "Self";
                    command.Execute(resource);
                }
            });

        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        public GroupHierarchyModel GroupHierarchyModel { get; protected set; }

        public string HashString => GetHashString();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// A node marked valid makes its ancestors valid too (ValidateParent).
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set
            {
                SetProperty(ref _isValid, value);
                if (value)
                {
                    ValidateParent();
                }
            }
        }

        public string MonitorId { get; set; }

        [JsonProperty]
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                DisplayName = value;
            }
        }

        public GroupOperationType? OperationType
        {
            get => _operationType;
            set => SetProperty(ref _operationType, value);
        }

        [JsonProperty]
        public int Order
        {
            get => _order;
            set => SetProperty(ref _order, value);
        }

        public HierarchyTreeGroupItem Parent
        {
            get => _parent;
            set => SetProperty(ref _parent, value);
        }

        public void Delete() => Parent?.Delete(this);

        public void Detach() => Parent?.Detach(this);

        public abstract List<GroupHierarchyModelBase> GetModel();

        /// <summary>
        /// Takes the loaded state as the unchanged one.
        /// </summary>
        public virtual void Load()
        {
            ResetChangeStatus();
        }

        protected abstract void ExecuteDeleteCommand();

        protected abstract string GetHashString();

        /// <summary>
        /// The model sent to the server for this node: its place in the tree now and its pending operation.
        /// </summary>
        protected GroupHierarchyModelBase GetObjectModel()
        {
            return new GroupHierarchyModelBase
            {
                Id = GroupHierarchyModel.Id,
                Name = Name ?? GroupHierarchyModel.Name,
                Order = Order,
                ParentId = Parent?.GroupHierarchyModel.Id,
                ResourceGroupItemId = GroupHierarchyModel.ResourceGroupItemId,
                OperationType = OperationType,
                Type = GroupHierarchyModel.Type
            };
        }

        private ICommand ResourceDropCommand(object data, out DraggableResource resource)
        {
            resource = data switch
            {
                DraggableResource draggable => draggable,
                HierarchyTreeGroupItem group => new DraggableResource
                {
                    MonitoringResource = new GroupContainerVm(group) { MetaInfo = group }
                },
                HierarchyTreeItem leaf when leaf.ResourceVm is IConfigResource configResource => Dragged(configResource, leaf),
                ResourceTreeItem { ResourceVm: IConfigResource configResource } => Dragged(configResource, null),
                IMonitoringResource monitoringResource => new DraggableResource { MonitoringResource = monitoringResource },
                _ => null
            };

            return this is HierarchyTreeGroupItem groupItem
                ? groupItem.ResourceDropCommand
                : ((HierarchyTreeItem)this).ResourceDropCommand;
        }

        private static DraggableResource Dragged(IConfigResource configResource, IHierarchyTreeItem item)
        {
            configResource.MetaInfo = item;
            return new DraggableResource { MonitoringResource = configResource };
        }

        private DialogVm BuildDeleteConfirmationDialog()
        {
            DialogVm dialog = null;
            dialog = new DialogVm
            {
                Content = new AlertVm { Content = "Delete the selected item?" },
                ShowHeader = false,
                ShowActionButtons = true,
                OkCommand = new DelegateCommand(() =>
                {
                    HideDialog(dialog);
                    Delete();
                }),
                CancelCommand = new DelegateCommand(() => HideDialog(dialog))
            };
            return dialog;
        }

        protected virtual void ValidateParent()
        {
        }
    }
}

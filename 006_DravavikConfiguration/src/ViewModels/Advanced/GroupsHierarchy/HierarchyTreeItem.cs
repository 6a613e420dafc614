/*
 * Acts as the view model for one resource leaf inside a group of the hierarchy tree. It wraps the
 * resource model, builds its resource view model lazily from a shared cache, and records Parent
 * and Order baselines at Load so later moves set the node's operation type. Drops onto a leaf are
 * handed to its parent group, which places the dropped node right after the leaf. GetModel reports
 * a single change record or none.
 */
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy
{
    [JsonObject(MemberSerialization.OptIn)]
    public class HierarchyTreeItem : BaseTreeItem
    {
        #region Fields

        private readonly ResourceModel _resourceModel;
        private readonly IResourceVmFactory _resourceVmFactory;
        private readonly ISystemLogger _systemLogger;
        private ICommand? _resourceDropCommand;
        private ResourceVm? _resourceVm;

        #endregion

        public HierarchyTreeItem(GroupHierarchyModel model,
            ResourceModel resourceModel,
            ISystemLogger systemLogger,
            IResourceVmFactory resourceVmFactory)
        {
            _resourceModel = resourceModel;
            _systemLogger = systemLogger;
            _resourceVmFactory = resourceVmFactory;
            GroupHierarchyModel = model;
            // A leaf counts as valid on creation, so a group's Load keeps it.
            IsValid = true;
        }
        #region Properties

        public ICommand ResourceDropCommand =>
            _resourceDropCommand ??= new DelegateCommand<DraggableResource>(ExecuteAddDropCommand,
                CanExecuteAddDropCommand);

        /// <summary>
        /// If the factory returns null, nothing is cached, and the build is tried again on the next
        /// access.
        /// </summary>
        public ResourceVm ResourceVm => _resourceVm ??= Build();

        #endregion

        #region Public

        /// <summary>
        /// A leaf with no pending operation contributes no record, and the group simply skips the
        /// null.
        /// </summary>
        public override List<GroupHierarchyModelBase> GetModel()
        {
            return OperationType is not null
                ? [GetObjectModel()]
                : null;
        }

        /// <summary>
        /// Uses the same baselines as a group: a changed Parent sets AddAndMove, and a changed
        /// Order sets Move only when nothing else is pending.
        /// </summary>
        public override void Load()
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

            base.Load();
        }

        #endregion

        #region Protected

        protected override void ExecuteDeleteCommand()
        {
            ShowDialog(_deleteConfirmationDialog);
        }

        protected override string GetHashString()
        {
            // The hash depends only on the resource Id, so reordering a leaf leaves its own hash
            // unchanged.
            return _resourceModel.Id.ToString();
        }

        protected override void ValidateParent()
        {
            ActivateChain();
        }


        /// <summary>
        /// Walks up from this leaf and marks every ancestor valid, to at most 50 levels, so each
        /// group on the path passes the IsValid filter in its Load.
        /// </summary>
        public void ActivateChain()
        {
            const int maxDepth = 50; // Защита от циклических ссылок
            int depth = 0;

            for (var current = Parent; current is not null && depth < maxDepth; current = current.Parent, depth++)
            {
                current.IsValid = true;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// MonitorId and IsSelected are copied only when the view model is built, not kept in sync
        /// afterwards.
        /// </summary>
        private ResourceVm Build()
        {
            ResourceVm resourceVm = _resourceVmFactory.GetCachedVm<ResourceVm>(_resourceModel, _systemLogger);

            if (resourceVm is not null)
            {
                resourceVm.MonitorId = MonitorId;
                resourceVm.IsSelected = IsSelected;
            }

            return resourceVm;
        }

        /// <summary>
        /// Refuses a drop whose dragged group is this leaf's parent or any ancestor. For a leaf in
        /// G2 under G1, dragging G1 walks G2 and then G1, finds the match, and refuses the drop.
        /// Drops are also refused while the parent's name is being edited.
        /// </summary>
        private bool CanExecuteAddDropCommand(DraggableResource draggableResource)
        {
            var isForbidden = false;

            if (draggableResource?.MonitoringResource is IConfigResource configResource &&
                configResource.MetaInfo is HierarchyTreeGroupItem targetGroup)
            {
                HierarchyTreeGroupItem current = Parent;

                while (current is not null)
                {
                    if (ReferenceEquals(current, targetGroup))
                    {
                        isForbidden = true;
                        break;
                    }

                    current = current.Parent;
                }
            }

            return !isForbidden
                   && draggableResource?.MonitoringResource is IConfigResource
                   && !Parent.IsEditing;
        }

        /// <summary>
        /// Passes this leaf as the anchor, so the parent inserts the dropped node right after it.
        /// </summary>
        private void ExecuteAddDropCommand(DraggableResource draggableResource)
        {
            Parent.ExecuteResourceDrop(draggableResource, this);
        }

        #endregion
    }
}

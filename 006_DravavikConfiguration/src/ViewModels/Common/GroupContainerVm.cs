/*
 * Presents a group node from the group hierarchy as a configuration resource. It keeps the node it
 * was built from and carries the header, metadata and notifier members the contract needs.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;

namespace Dravavik.Configuration.ViewModels.Common
{
    internal class GroupContainerVm : ResourceVm, IConfigResource
    {
        #region ctor

        public GroupContainerVm(HierarchyTreeGroupItem item)
        {
            Item = item;
        }

        #endregion ctor

        #region Public property

        /// <summary>
        /// Set once in the constructor; the wrapped node cannot be swapped later.
        /// </summary>
        public HierarchyTreeGroupItem Item { get; }

        public bool ShowCustomHeader { get; set; }

        public object MetaInfo { get; set; }

        public IChangeNotifier ChangeNotifier { get; }

        #endregion Public property

        #region IConfigResource Implementation

        /// <summary>
        /// Forwards to the inherited resource model, so contract and base class share one value.
        /// </summary>
        ResourceModel IConfigResource.ResourceModel { get => base.ResourceModel; set => base.ResourceModel = value; }

        #endregion IConfigResource Implementation
    }
}

using System;

namespace Dravavik.Common.Models
{
    public class ViewItem
    {
        /// <summary>
        /// Save adapter area info
        /// It should be CompositeViewItemDimension
        /// </summary>
        public object Area { get; set; }
        /// <summary>
        /// Saves ViewItem ID
        /// </summary>
        public string LayoutItemId { get; set; }

        /// <summary>
        /// The index of this view item in the layout
        /// </summary>
        public int? Order { get; set; }

        /// <summary>
        /// ResourceId
        /// </summary>
        public Guid ResourceId { get; set; }

        /// <summary>
        /// Saves player settings for resource.
        /// currently is "BasePlayerViewModal"
        /// Maybe need to use different view to control different resource plugin UI.
        /// </summary>
        public object Settings { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// Builds the resource trees of the resource pages (numeric IDs, views): groups by display
    /// category, the artificial groups of the playback-only categories, and the resource behind a group
    /// child.
    /// </summary>
    public static class ResourceTreeHelper
    {
        /// <summary>
        /// The resource of a group child when its id is known and it is no group itself; null makes the
        /// caller treat the child as a nested group.
        /// </summary>
        public static ResourceModel ValidateResourceGroup(ResourceGroupModel child, Dictionary<Guid, ResourceModel> resourceModels)
        {
            return resourceModels.TryGetValue(child.Id, out var resourceModel) && ResourceHelper.IsValidGroupResource(child.Type)
                ? resourceModel
                : null;
        }

        /// <summary>
        /// One group per display category (categories in order, items by name ignoring case); the
        /// playback-only categories are left to GetAdditionalResourceGroups.
        /// </summary>
        public static List<ICollectionObject> GetCategoryTreeItems(IEnumerable<ICollectionObject> collection, bool clearSelection)
        {
            var objects = collection
                .Where(v => !string.IsNullOrWhiteSpace(v?.DisplayCategory) && !v.ResourceType.IsSpecialGroupCategory())
                .ToList();

            if (clearSelection)
            {
                objects.ForEach(v => v.IsSelected = false);
            }

            return objects
                .GroupBy(v => v.DisplayCategory)
                .OrderBy(g => g.Key)
                .Select(g => (ICollectionObject)new ResourceTreeGroupItem
                {
                    Type = g.Key,
                    Items = g.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList()
                })
                .ToList();
        }

        /// <summary>
        /// The artificial groups (one per display category) of the playback-only resources.
        /// </summary>
        public static List<ICollectionObject> GetAdditionalResourceGroups(IEnumerable<ICollectionObject> allObjects)
        {
            return allObjects
                .Where(v => v.ResourceType.IsSpecialGroupCategory())
                .GroupBy(v => v.DisplayCategory)
                .Select(g =>
                {
                    var group = new ResourceTreeGroupItem { IsArtificialGroup = true, Items = g.ToList(), Type = g.Key };
                    group.MapChildren();
                    return (ICollectionObject)group;
                })
                .ToList();
        }
    }
}

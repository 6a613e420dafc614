/*
 * Builds groups and camera leaves of the group hierarchy tree by hand. It checks the change
 * records GetModel reports after a reorder, a reparent, a drag-and-drop onto another group and a
 * detach. It also checks that nested children in hierarchy JSON deserialize.
 */
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;
using Dravavik.Configuration.ViewModels.Common;
using Newtonsoft.Json;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class AdvancedHierarchyTests
{
    /// <summary>
    /// The four remaining constructor arguments are null, as the tests don't use them.
    /// </summary>
    private static HierarchyTreeGroupItem Group(string name) =>
        new(new GroupHierarchyModel { Id = Guid.NewGuid(), Name = name, Type = ResourceType.ResourceGroup }, null, null, null, null);

    /// <summary>
    /// The hierarchy model and the resource model share one Guid. The order is set both on the item
    /// and through AddResource, so the leaf and its parent agree.
    /// </summary>
    private static HierarchyTreeItem Leaf(HierarchyTreeGroupItem parent, int order)
    {
        var id = Guid.NewGuid();
        var leaf = new HierarchyTreeItem(new GroupHierarchyModel { Id = id, Order = order, Type = ResourceType.Camera },
            new ResourceModel { Id = id, ResourceType = ResourceType.Camera }, null, null) { Parent = parent, Order = order };
        parent.AddResource(leaf, order);
        return leaf;
    }

    [Fact]
    public void MovedNodeReportsItsNewPlace()
    {
        var root = Group("root");
        var other = Group("other");
        var leaf = Leaf(root, 0);
        // Load is called before any change; the test then expects GetModel to report nothing
        // (null).
        leaf.Load();
        Assert.Null(leaf.GetModel());

        leaf.Order = 2;
        Assert.Equal(GroupOperationType.Move, Assert.Single(leaf.GetModel()).OperationType);

        // A new parent should turn the earlier Move into AddAndMove. That record carries the new
        // parent's id and keeps Order 2.
        leaf.Parent = other;
        var moved = Assert.Single(leaf.GetModel());
        Assert.Equal(GroupOperationType.AddAndMove, moved.OperationType);
        Assert.Equal(other.GroupHierarchyModel.Id, moved.ParentId);
        Assert.Equal(2, moved.Order);
    }

    [Fact]
    public void NodeDroppedOnAnotherGroupIsSavedAsAMoveNotADeletion()
    {
        var from = Group("from");
        var to = Group("to");
        var leaf = Leaf(from, 0);
        leaf.Load();

        // The leaf reaches the drop wrapped in a ConfigRelayResourceVm's MetaInfo, as a dragged
        // item would.
        to.ExecuteResourceDrop(new DraggableResource { MonitoringResource = new ConfigRelayResourceVm { MetaInfo = leaf } }, null);

        // "?? []" covers GetModel returning null when the source group has nothing to report.
        Assert.DoesNotContain(from.GetModel() ?? [], m => m.OperationType == GroupOperationType.Delete);
        var moved = Assert.Single(to.GetModel());
        Assert.Equal(GroupOperationType.AddAndMove, moved.OperationType);
        Assert.Equal(to.GroupHierarchyModel.Id, moved.ParentId);
    }

    [Fact]
    public void DetachedNodeIsReportedDeletedOnceAndSiblingsCloseUp()
    {
        var root = Group("root");
        var first = Leaf(root, 0);
        var second = Leaf(root, 1);

        // Load is not called here; removing the first leaf should move the second from order 1 to
        // 0.
        root.Detach(first);

        var deleted = Assert.Single(root.GetModel(), m => m.OperationType == GroupOperationType.Delete);
        Assert.Equal(first.GroupHierarchyModel.Id, deleted.Id);
        Assert.Equal(0, second.Order);
        // A second GetModel call must not report the deletion again.
        Assert.DoesNotContain(root.GetModel() ?? [], m => m.OperationType == GroupOperationType.Delete);
    }

    [Fact]
    public void NestedTreeNodeReadsSeveralChildren()
    {
        // Children nest two levels deep, and "a" has one child.
        var root = JsonConvert.DeserializeObject<GroupHierarchyModel>(
            """{"Name":"root","Children":[{"Name":"a","Children":[{"Name":"a1"}]},{"Name":"b"}]}""");

        Assert.Equal(["a", "b"], root.Children.Select(c => c.Name));
        Assert.Equal("a1", Assert.Single(root.Children[0].Children).Name);
    }
}

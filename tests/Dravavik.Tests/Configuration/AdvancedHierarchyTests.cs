using Dravavik.Common.Models;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class AdvancedHierarchyTests
{
    private static HierarchyTreeGroupItem Group(string name) =>
        new(new GroupHierarchyModel { Id = Guid.NewGuid(), Name = name, Type = ResourceType.ResourceGroup }, null, null, null, null);

    private static HierarchyTreeItem Leaf(HierarchyTreeGroupItem parent, int order)
    {
        var id = Guid.NewGuid();
        var leaf = new HierarchyTreeItem(new GroupHierarchyModel { Id = id, Order = order, Type = ResourceType.Camera },
            new ResourceModel { Id = id, ResourceType = ResourceType.Camera }, null, null) { Parent = parent, Order = order };
        parent.AddResource(leaf, order);
        return leaf;
    }

    [Fact]
    public void MovedAndDeletedNodesAreReportedOnce()
    {
        var root = Group("root");
        var first = Leaf(root, 0);
        var second = Leaf(root, 1);
        root.Load();
        Assert.Null(root.GetModel());

        second.Order = 0;
        first.Order = 1;
        var moved = root.GetModel();
        Assert.All(moved, m => Assert.Equal(GroupOperationType.Move, m.OperationType));
        Assert.Equal(2, moved.Count);

        root.Load();
        root.Detach(first);
        var afterDelete = root.GetModel();
        var deleted = Assert.Single(afterDelete, m => m.OperationType == GroupOperationType.Delete);
        Assert.Equal(first.GroupHierarchyModel.Id, deleted.Id);
        Assert.Equal(0, second.Order);
        Assert.DoesNotContain(root.GetModel() ?? [], m => m.OperationType == GroupOperationType.Delete);
    }
}

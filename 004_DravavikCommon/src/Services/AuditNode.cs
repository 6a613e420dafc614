/*
 * Holds one workflow step's latest audit Id and the key of its parent step.
 */
namespace Dravavik.Common.Services;

public class AuditNode
{
    public AuditNode(string? parentKey, string? id = null)
    {
        Id = id;
        ParentKey = parentKey;
    }

    public string? Id { get; set; }
    public string? ParentKey { get; set; }
}

namespace Dravavik.Common.Models;

/// <summary>
/// Resource group edits; OrderChange and ParentChange move a group without renaming it.
/// </summary>
public enum GroupOperationType
{
    Add,
    Delete,
    GroupRename,
    OrderChange,    
    ParentChange
}

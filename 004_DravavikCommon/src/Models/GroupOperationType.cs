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
    ParentChange,
    // Appended for the Configuration module (006), which names these.
    Move,
    AddAndMove,
    Update,
    UNGROUP,
    Merge,
    Remove,
    None
}

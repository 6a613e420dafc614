/*
 * Group operations are numbered from 0 in declaration order, so Move is 5 and None is 11.
 */
namespace Dravavik.Common.Models;

public enum GroupOperationType
{
    Add,
    Delete,
    GroupRename,
    OrderChange,    
    ParentChange,
    // The Configuration module (006) uses these.
    Move,
    AddAndMove,
    Update,
    UNGROUP,
    Merge,
    Remove,
    None
}

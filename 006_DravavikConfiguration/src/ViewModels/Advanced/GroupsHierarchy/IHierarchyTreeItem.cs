/*
 * Declares a disposable node of a groups hierarchy tree, with display state, a parent group link,
 * a sort order and an attached Tag. It also declares operations to load, delete and detach the
 * node and to produce a list of GroupHierarchyModelBase models.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;

public interface IHierarchyTreeItem : IDisposable
{
    ICommand DeleteCommand { get; }
    GroupHierarchyModel GroupHierarchyModel { get; }
    string HashString { get; }
    bool IsExpanded { get; }
    bool IsSelected { get; }
    bool IsValid { get; set; }
    string Name { get; }
    GroupOperationType? OperationType { get; set; }
    int Order { get; set; }
    HierarchyTreeGroupItem Parent { get; set; }
    object Tag { get; set; }

    void Delete();
    void Detach();
    List<GroupHierarchyModelBase> GetModel();
    void Load();
}

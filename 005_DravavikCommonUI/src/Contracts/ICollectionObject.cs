using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Dravavik.Common.Models;

namespace Dravavik.Common.UI.Contracts;

/// <summary>
/// A node of a resource tree (a group or a resource). Marked nodes passed the filter; a group's
/// Items are its children, a resource has none (null).
/// </summary>
public interface ICollectionObject : ISupportLazyLoading, INotifyPropertyChanged, IDisposable
{
    Guid Id { get; }
    ResourceModel ResourceModel { get; }
    string Name { get; }
    string DisplayCategory { get; }
    ResourceType ResourceType { get; }
    bool IsVisible { get; set; }
    int Depth { get; set; }
    bool IsExpanded { get; set; }
    bool IsSelected { get; set; }
    bool IsFiltered { get; }
    List<ICollectionObject> Items { get; }
    ICommand SelectedItemCommand { get; set; }

    /// <summary>Builds the node's view of its children.</summary>
    void CreateView();

    /// <summary>Marks the node (and its children) against the filter text.</summary>
    void Mark(string filterText);

    /// <summary>Disposes the node; a group leaves its children alone when <paramref name="disposeItems"/> is false.</summary>
    void Dispose(bool disposeItems);
}

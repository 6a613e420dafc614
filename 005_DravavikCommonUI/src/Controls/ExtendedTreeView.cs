namespace Dravavik.Common.UI.Controls;

using System;
using System.Collections;
using System.Collections.Generic;

using Contracts;

using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

/// <summary>
/// Expands or collapses marked, visible entries. Requests made while the control is hidden are
/// queued and replayed once it becomes visible.
/// </summary>
public class ExtendedTreeView : TreeView
{
    private static int DesiredDepth = 3;

    private static readonly int MaxExpansionDepth = 10;

    /// <summary>
    /// Holds the items reached while hidden. Each Expand or Collapse clears it first, so only the
    /// latest request is replayed.
    /// </summary>
    private List<object> _unprocessed = [];

    /// <summary>
    /// IsExpanded Dependency Property.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
        nameof(IsExpanded),
        typeof(bool),
        typeof(ExtendedTreeView),
        new PropertyMetadata(false, (o, e) => { (o as ExtendedTreeView)?.ToggleExpansion(); }));

    public ExtendedTreeView()
    {
        IsVisibleChanged += ExtendedTreeView_IsVisibleChanged;
    }

    private void ExtendedTreeView_IsVisibleChanged(
        object sender,
        DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            // Queued on the dispatcher so the replay runs after the visibility change has
            // finished.
            Dispatcher.InvokeAsync(HandleDelayedProcessing);
        }
    }

    protected override void OnItemsSourceChanged(
        IEnumerable oldValue,
        IEnumerable newValue)
    {
        base.OnItemsSourceChanged(oldValue, newValue);
        // A new source gets the current IsExpanded state applied to it.
        ToggleExpansion();
    }

    private static void ExpandAll(
        ItemsControl items,
        bool expand)
    {
        foreach (object obj in items.Items)
        {
            var item = (obj as ICollectionObject)!;

            // if only the top level nodes are set to marked we no longer need to continue
            if ((item.IsVisible == false) || // we are not visible
                (item.IsMarked == false) || // this item is not marked
                (expand && (item.Depth > DesiredDepth))) // if we are expanding and go to far
            {
                // This returns rather than continues, so the first failing item also skips all of
                // its later siblings. The depth limit applies only when expanding.
                return; // then exit here
            }

            // if this is a treeviewitem then it needs to be expanded
            if (items is TreeViewItem viewItem)
            {
                viewItem.IsExpanded = expand;

                // Children without a generated container are skipped.
                if (items.ItemContainerGenerator.ContainerFromItem(obj) is ItemsControl innerItems)
                {
                    ExpandAll(innerItems, expand);
                }
            }
        }
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    /// <summary>
    /// Toggles the expansion state of the TreeView based on the IsExpanded property.
    /// </summary>
    private void ToggleExpansion()
    {
        if (IsExpanded)
        {
            if (ItemsSource != null)
            {
                Expand();
            }
        }
        else
        {
            Collapse();
        }
    }

    /// <summary>
    /// Expands all items in the TreeView.
    /// </summary>
    private async void Expand()
    {
        try
        {
            // Exceptions here are swallowed by the catch below. This also covers items that are
            // not ICollectionObject.
            await Task.Delay(200);

            _unprocessed.Clear();
            // This counts top-level items, not tree levels. At most MaxExpansionDepth roots are
            // expanded, and the first hidden or unmarked root ends the loop.
            var depth = 0;
            foreach (object? item in ItemsSource!)
            {
                var ent = (item as ICollectionObject)!;

                // if only the top level nodes are set to marked we no longer need to continue
                if ((ent.IsVisible == false) || // we are not visible
                    (ent.IsMarked == false) || // this item is not marked
                    (MaxExpansionDepth <= depth)) // if we are expanding and go to far
                {
                    break; // then exit here
                }

                depth++;

                // Roots are spaced 200 ms apart. With 10 roots, the last one starts about 2.2 s
                // after the call (200 + 10 × 200).
                await Task.Delay(200);

                object? obj = item; // this is done since the foreach property will eventually be overwritten

                // Visibility is checked per root, so a run can split between dispatched and queued
                // items.
                if (IsVisible)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        // if this is a treeviewitem then it needs to be expanded
                        if (ItemContainerGenerator.ContainerFromItem(obj) is TreeViewItem tviItem)
                        {
                            ExpandAll(tviItem, true);
                            tviItem.IsExpanded = true;
                        }
                    }, DispatcherPriority.Render);
                }
                else
                {
                    _unprocessed.Add(obj);
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Collapses all items in the TreeView.
    /// </summary>
    private void Collapse()
    {
        _unprocessed.Clear();
        if (ItemsSource != null)
        {
            foreach (object? item in ItemsSource)
            {
                if (IsVisible)
                {
                    // get the TreeViewItem regardless of level
                    if (ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem tviItem)
                    {
                        ExpandAll(tviItem, false);
                        tviItem.IsExpanded = false;
                    }
                }
                else
                {
                    _unprocessed.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Processes delayed events that have been saved.
    /// </summary>
    private void HandleDelayedProcessing()
    {
        foreach (object item in _unprocessed)
        {
            DependencyObject container = ItemContainerGenerator.ContainerFromItem(item);

            // if this is a treeviewitem then it needs to be expanded
            if (container is TreeViewItem treeItem)
            {
                // Uses IsExpanded as it is now, not as it was when the item was queued.
                if (IsExpanded)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        ExpandAll(treeItem, true);
                        treeItem.IsExpanded = true;
                    });
                }
                else
                {
                    ExpandAll(treeItem, false);
                    treeItem.IsExpanded = false;

                }
            }
        }

        // Items that had no container are dropped here, not retried.
        _unprocessed.Clear();
    }
}

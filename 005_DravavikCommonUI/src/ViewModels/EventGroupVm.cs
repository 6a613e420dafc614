/*
 * Groups several events under one tree node that stands for whichever child is selected. The group
 * listens to each child's PropertyChanged: when a child becomes selected, it raises
 * SelectionChanged with that child and refreshes its own description. State loading, matching and
 * depth assignment are passed down recursively, so groups can nest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

using Dravavik.Common.Models.Search;

namespace Dravavik.Common.UI.ViewModels;

public class EventGroupVM : EventVm
{
    public event Action<EventVm> SelectionChanged;
    public EventGroupVM(List<EventVm> events, EventModel model) : base(model)
    {
        EventList = events;
        events.ForEach(v => v.PropertyChanged += EventGroupVM_PropertyChanged);
        Collection = CollectionViewSource.GetDefaultView(EventList);
    }

    private void EventGroupVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is EventVm vm && e.PropertyName == nameof(IsSelected) && vm.IsSelected)
        {
            SelectionChanged?.Invoke(vm);
            RaisePropertyChanged(nameof(EventDescription));
        }
    }

    public override void LoadState(EventVm eventVm)
    {
        EventList.ForEach(m => { m.LoadState(eventVm); });
        // The group counts as selected if any child matched the loaded state.
        IsSelected = EventList.Any(v => v.IsSelected);
    }

    public ICollectionView Collection { get; set; }
    /// <summary>
    /// Takes the first selected child. With no child selected, it is null, and so is GetItem.
    /// </summary>
    public override string EventDescription => EventList.FirstOrDefault(v => v.IsSelected)?.EventDescription;
    public List<EventVm> EventList { get; set; }
    public override bool Contains(EventVm item)
    {
        return item != null && EventList.Any(v => v.Contains(item));
    }
    public override EventModel GetItem()
    {
        return EventList.FirstOrDefault(v => v.IsSelected)?.GetItem();
    }

    /// <summary>
    /// Gives this node the passed depth and each child one more, recursing into nested groups.
    /// UpdateDepth() on a root yields depth 0 for the root, 1 for its children and 2 for
    /// grandchildren.
    /// </summary>
    public void UpdateDepth(int depth = 0)
    {
        this.Depth = depth;
        depth++;
        EventList.ForEach(v =>
        {
            v.Depth = depth;
            if (v is EventGroupVM vm)
            {
                vm.UpdateDepth(depth);
            }
        });
    }
}

/*
 * Groups child event view models into one tree node. It subscribes to each child's property
 * changes, so a child becoming selected raises SelectionChanged and refreshes the group's
 * description. The description and the item come from the first selected child. Contains and
 * LoadState pass through to every child, and UpdateDepth numbers the levels of nested groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Dravavik.Common.Models.Search;

namespace Dravavik.Search.ViewModels;

public class EventGroupVM : EventVM
{
    public event Action<EventVM> SelectionChanged;

    public EventGroupVM(List<EventVM> events, EventModel model): base(model)
    {
        EventList = events;
        for (int i = 0; i < events.Count; i++)
        {
            events[i].PropertyChanged += EventGroupVM_PropertyChanged;
        }
        // GetDefaultView returns the view that WPF shares for this list, so any sorting or
        // filtering applied here affects every binding to EventList.
        Collection = CollectionViewSource.GetDefaultView(EventList);
    }

    private void EventGroupVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a child turning selected counts; deselection raises nothing here.
        if (e.PropertyName == nameof(IsSelected) && sender is EventVM item && item.IsSelected)
        {
            SelectionChanged?.Invoke(item);
            RaisePropertyChanged(nameof(EventDescription));
        }
    }

    public override void LoadState(EventVM eventVM)
    {
        EventList.ForEach((eventModel) => eventModel.LoadState(eventVM));
    }

    public ICollectionView Collection { get; set; }

    public override string EventDescription
    {
        get
        {
            // Null when no child is selected.
            return EventList.FirstOrDefault(i => i.IsSelected)?.EventDescription;
        }
    }

    public List<EventVM> EventList { get; set; }

    public override bool Contains(EventVM item)
    {
        return item is not null && EventList.Any(v => v.Contains(item));
    }

    public override EventModel GetItem()
    {
        return EventList.FirstOrDefault(x => x.IsSelected)?.Item;
    }

    public void UpdateDepth(int depth = 0)
    {
        Depth = depth;
        EventList.ForEach(v =>
        {
            // Example: a root group at depth 0 gives its children depth 1, and a nested group's
            // children get depth 2.
            var newDepth = depth + 1;
            v.Depth = newDepth;
            if (v is EventGroupVM eventGroupVM)
                eventGroupVM.UpdateDepth(newDepth);
        });
    }
}

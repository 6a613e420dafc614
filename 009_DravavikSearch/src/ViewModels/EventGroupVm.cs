using System;
using System.ComponentModel;
using System.Windows.Data;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels;

public class EventGroupVm : CommonEventGroupVm<EventVm>
{
    private Action<EventVm> _selectionChanged;
    private ICollectionView _collection;

    public EventGroupVm(EventModel model) : base(model) { }

    public EventGroupVm() : this(null) { }

    /// <summary>
    /// Only a child turning selected is forwarded; a deselection raises nothing, so listeners
    /// see the newly chosen event, not the one given up. The children are added after the group is
    /// made, so they are watched from the first subscription on.
    /// </summary>
    public event Action<EventVm> SelectionChanged
    {
        add
        {
            if (_selectionChanged == null)
            {
                EventList.ForEach(v => v.PropertyChanged += EventGroupVm_PropertyChanged);
            }
            _selectionChanged += value;
        }
        remove => _selectionChanged -= value;
    }

    /// <summary>
    /// The shared default view of the finished child list.
    /// </summary>
    public ICollectionView Collection => _collection ??= CollectionViewSource.GetDefaultView(EventList);

    /// <summary>
    /// Passes the given event state on to every event in this group.
    /// </summary>
    public override void LoadState(EventVm eventVm)
    {
        EventList.ForEach(m => m.LoadState(eventVm));
    }

    private void EventGroupVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsSelected) && sender is EventVm item && item.IsSelected)
        {
            _selectionChanged?.Invoke(item);
            // The description follows the first selected child, so it is refreshed whenever a
            // child becomes selected.
            RaisePropertyChanged(nameof(EventDescription));
        }
    }

    /// <summary>
    /// Children sit one level below their group, e.g. a top group at 0 puts its events at 1 and a
    /// nested group's events at 2.
    /// </summary>
    public void UpdateDepth(int depth = 0)
    {
        Depth = depth;
        EventList.ForEach(v =>
        {
            var newDepth = depth + 1;
            v.Depth = newDepth;
            if (v is EventGroupVm eventGroupVm)
                eventGroupVm.UpdateDepth(newDepth);
        });
    }
}

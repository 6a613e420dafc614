using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.UI.ViewModels;

/// <summary>
/// An event that groups other events (EventItemVisitor builds the tree): selecting the group
/// stands for its selected child.
/// </summary>
public class CommonEventGroupVm<T> : EventVm where T : EventVm
{
    public CommonEventGroupVm(EventModel model) : base(model)
    {
    }

    public List<T> EventList { get; set; } = new List<T>();

    /// <summary>
    /// Called once every child is added: orders the children and places them one level deeper.
    /// </summary>
    public void FinalizeEventList()
    {
        EventList = EventList.OrderBy(v => v.Item?.OperationalEventTypeOrderMapping?.Order).ToList();
        EventList.ForEach(v => v.Depth = Depth + 1);
        RaisePropertyChanged(nameof(EventList));
    }

    public override string EventDescription => EventList.FirstOrDefault(v => v.IsSelected)?.EventDescription ?? base.EventDescription;

    public override EventModel GetItem() => EventList.FirstOrDefault(v => v.IsSelected)?.GetItem() ?? Item;

    public override void LoadState(EventVm eventVm)
    {
        EventList.ForEach(v => v.LoadState(eventVm));
        IsSelected = EventList.Any(v => v.IsSelected);
    }

    public override bool Contains(EventVm item) => Contains((IEventItem)item);

    public override bool Contains(IEventItem item) => item != null && (item.Item?.ID == Item?.ID || EventList.Any(v => v.Contains(item)));

    public override void ResetState()
    {
        EventList.ForEach(v => v.ResetState());
        IsSelected = false;
    }
}

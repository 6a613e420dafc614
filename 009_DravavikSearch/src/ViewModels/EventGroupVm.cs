using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels;

public class EventGroupVm : CommonEventGroupVm<EventVm>
{
    public EventGroupVm(EventModel model) : base(model) { }

    public EventGroupVm() : this(null) { }

    /// <summary>
    /// Passes the given event state on to every event in this group.
    /// </summary>
    public override void LoadState(EventVm eventVm)
    {
        EventList.ForEach(m => m.LoadState(eventVm));
    }
}

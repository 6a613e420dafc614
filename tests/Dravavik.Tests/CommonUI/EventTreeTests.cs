/*
 * Checks how EventItemVisitor.Group turns flat EventVm items into root items and groups, using
 * each event's order mapping. The Event helper sets an event's code, its order and an optional
 * parent ID. EventGroupVm is a concrete group type for the visitor to create.
 */
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Xunit;

namespace Dravavik.Tests.CommonUI;

/// <summary>
/// The event list of the search criteria and the alarm rules: EventItemVisitor turns the flat
/// event types into the tree the picker shows.
/// </summary>
public class EventTreeTests
{
    /// <summary>The parts' group types add only views (WPF) to CommonEventGroupVm.</summary>
    public class EventGroupVm : CommonEventGroupVm<EventVm>
    {
        public EventGroupVm(EventModel model) : base(model) { }

        public EventGroupVm() : this(null) { }
    }

    /// <summary>
    /// The description is "Event-" plus the ID, so assertions can identify which event a group
    /// reports.
    /// </summary>
    private static EventVm Event(int id, int code, int order, int? parent = null) => new(new EventModel
    {
        ID = id,
        EventCode = code,
        EventDescription = $"Event-{id}",
        OperationalEventTypeOrderMapping = new OperationalEventTypeOrderMappingModel
        {
            EventCode = code,
            Order = order,
            ParentTypeOperationalEventId = parent
        }
    });

    [Fact]
    public void ParentsBecomeGroupsOrphansAndCodelessEventsAreDroppedAndRootsFollowTheirOrder()
    {
        var events = new List<EventVm>
        {
            Event(1, 10, order: 2),
            Event(2, 20, order: 2, parent: 1),
            Event(3, 21, order: 1, parent: 1),
            Event(4, 0, order: 0),
            Event(5, 30, order: 3, parent: 99),
            Event(6, 7, order: 1)
        };

        // Event 4 has code 0 and event 5 names a parent ID that is not in the list; neither is
        // expected in the tree.
        var tree = new EventItemVisitor<EventVm, EventGroupVm>().Group(events);

        // Roots are expected by Order: event 6 (order 1) before event 1 (order 2), which becomes a
        // group because events 2 and 3 name it.
        Assert.Equal(new[] { 6, 1 }, tree.Select(v => v.Item.ID));
        var group = Assert.IsType<EventGroupVm>(tree[1]);
        // Children are ordered too: event 3 (order 1) before event 2 (order 2), each at depth 1.
        Assert.Equal(new[] { 3, 2 }, group.EventList.Select(v => v.Item.ID));
        Assert.All(group.EventList, v => Assert.Equal(1, v.Depth));
    }

    [Fact]
    public void AGroupStandsForItsSelectedChild()
    {
        var group = (EventGroupVm)new EventItemVisitor<EventVm, EventGroupVm>()
            .Group(new List<EventVm> { Event(1, 10, 1), Event(2, 20, 1, parent: 1), Event(3, 21, 2, parent: 1) })
            .Single();

        // The loaded event has ID 9 but code 21, so the child with code 21, event 3, is expected
        // to be selected.
        group.LoadState(Event(9, 21, 0));

        Assert.Equal(3, group.GetItem().ID);
        Assert.Equal("Event-3", group.EventDescription);
        // Contains is expected to match on the event code, since this is a new EventVm.
        Assert.True(group.Contains(Event(3, 21, 0)));
    }
}

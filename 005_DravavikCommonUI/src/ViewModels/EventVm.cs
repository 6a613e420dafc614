/*
 * Selectable tree node for one event model. It exposes depth, expansion and enabled flags for
 * display, derives a group name and event type from the model, and selects itself when a loaded
 * state carries the same event code. EventGroupVM overrides the virtual members to act for its
 * children.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.UI.ViewModels;

public class EventVm : SelectableVm<EventModel>, IEventItem
{
    public EventVm(EventModel model) : base(model)
    {
    }

    public virtual void LoadState(EventVm eventVm)
    {
        // A null argument or null codes give false, so the node is deselected.
        IsSelected = (Item?.EventCode.Equals(eventVm?.Item?.EventCode)).GetValueOrDefault();
    }

    private int _depth;
    public int Depth
    {
        get { return _depth; }
        set { SetProperty(ref _depth, value, nameof(Depth)); }
    }

    private bool _isExpanded;
    public bool IsExpanded
    {
        get { return _isExpanded; }
        set { SetProperty(ref _isExpanded, value, nameof(IsExpanded)); }
    }

    public virtual string EventDescription => Item.EventDescription;

    public string EventDisplayText => Item.EventDisplayText;
    /// <summary>
    /// Text after the first hyphen of the description: "Door-Front" gives "Front", and a
    /// description without a hyphen gives an empty string.
    /// </summary>
    public string GroupName => !Item.EventDescription.Contains('-') ? string.Empty : Item.EventDescription.Substring(Item.EventDescription.IndexOf('-') + 1);
    public virtual bool Contains(EventVm item) => item != null && item.Item.ID == Item.ID;
    public EventType EventType => (EventType)Item.EventCode;
    private bool _isEnabled = true;
    public bool IsEnabled
    {
        get { return _isEnabled; }
        set { SetProperty(ref _isEnabled, value, nameof(IsEnabled)); }
    }
    public virtual EventModel GetItem()
    {
        return Item;
    }

    public virtual EventType ConditionEventType => EventType;

    /// <summary>
    /// An IEventItem that is not an EventVm becomes null and so deselects this node.
    /// </summary>
    public virtual void LoadState(IEventItem eventVm) => LoadState(eventVm as EventVm);

    public virtual bool Contains(IEventItem item) => item != null && item.Item?.ID == Item?.ID;

    public virtual void ResetState() => IsSelected = false;

    /// <summary>
    /// An empty property name tells WPF bindings that every property may have changed.
    /// </summary>
    public void NotifyPropertyChanged() => RaisePropertyChanged(string.Empty);
}

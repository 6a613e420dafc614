/*
 * Wraps an EventModel as a selectable item with depth, expansion and enabled flags, which notify
 * through SetProperty. Its virtual members let EventGroupVM pass description, item lookup and
 * state loading down to its children.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels;

public class EventVM : SelectableVm<EventModel>
{
    private int _depth;
    private bool _isExpanded;
    private bool _isEnabled = true;

    public EventVM(EventModel model) : base(model)
    {
    }

    public virtual void LoadState(EventVM eventVM)
    {
        // Selected when the event codes match; if both sides resolve to null they compare equal,
        // so the item is selected.
        IsSelected = Item?.EventCode == eventVM?.Item?.EventCode;
    }
    public int Depth
    {
        get => _depth;
        set => SetProperty(ref _depth, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public virtual string EventDescription
    {
        get
        {
            return Item.EventDescription;
        }
    }

    public string EventDisplayText
    {
        get
        {
            return Item.EventDisplayText;
        }
    }

    public virtual bool Contains(EventVM item)
    {
        // Matches by model ID, not by reference; a null argument returns false before Item is
        // read.
        return item is not null && item.Item.ID == Item.ID;
    }

    public EventType EventType
    { 
        get 
        { 
            return (EventType)Item.EventCode;
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    public virtual EventModel GetItem()
    {
        return Item;
    }

    public void NotifyPropertyChanged()
    {
        // EventDescription has no setter, so callers use this to refresh its bindings after the
        // underlying data changes.
        RaisePropertyChanged(nameof(EventDescription));
    }
}

/*
 * View model contract for an event entry that wraps an EventModel and exposes display text, a
 * description, enabled and selected flags, a depth, and the event and condition types with change
 * notification. It also declares LoadState from another item, a Contains test, ResetState, GetItem
 * and a parameterless NotifyPropertyChanged.
 */
using System.ComponentModel;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.UI.ViewModels
{
    public interface IEventItem : INotifyPropertyChanged
    {
        EventModel Item { get; set; }
        string EventDisplayText { get; }
        string EventDescription { get; }
        bool IsEnabled { get; set; }
        bool IsSelected { get; set; }
        int Depth { get; set; }

        EventType EventType { get; }
        EventType ConditionEventType { get; }

        void LoadState(IEventItem eventVm);
        bool Contains(IEventItem item);
        void ResetState();
        EventModel GetItem();
        void NotifyPropertyChanged();
    }
}

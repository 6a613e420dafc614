/*
 * Timeline exposing a channel length with change notification and a JumpToPosition event; because
 * RaiseJumpToPosition is public, code outside the implementer can fire that event.
 */
using System;
using System.ComponentModel;

namespace Dravavik.Common.UI.Controls.PlayerControl
{
    public interface ITimeline : INotifyPropertyChanged
    {
        double ChannelLength { get; set; }

        event EventHandler<TimelineEventArgs>? JumpToPosition;
        void RaiseJumpToPosition(object sender, TimelineEventArgs e);
    }
}

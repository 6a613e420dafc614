using System;

namespace Dravavik.Common.UI.Controls.PlayerControl
{
    /// <summary>
    /// A position on a player's timeline that the user jumped to.
    /// </summary>
    public class TimelineEventArgs : EventArgs
    {
        public TimelineEventArgs(DateTime position)
        {
            Position = position;
        }

        public DateTime Position { get; }
    }
}

/*
 * Holds a duration text, a speed and an origin for one layout item of one monitor.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class QuickPlaybackCommand : LayoutItemCommand
    {
        public string Duration { get; set; }
        public int Speed { get; set; }
        public int Origin { get; set; }
    }
}

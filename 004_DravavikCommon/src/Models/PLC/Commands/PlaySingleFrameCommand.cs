/*
 * Holds a direction value for one layout item of one monitor.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class PlaySingleFrameCommand : LayoutItemCommand
    {
        public int Direction { get; set; }
    }
}

/*
 * Holds a playback speed for one layout item of one monitor.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class ChangeSpeedCommand : LayoutItemCommand
    {
        public double Speed { get; set; }
    }
}

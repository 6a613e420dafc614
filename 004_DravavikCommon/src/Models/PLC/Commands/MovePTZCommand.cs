/*
 * Holds pan, tilt and zoom speeds for one layout item of one monitor.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class MovePTZCommand : LayoutItemCommand
    {
        public int PanSpeed { get; set; }
        public int TiltSpeed { get; set; }
        public int ZoomSpeed { get; set; }
    }
}

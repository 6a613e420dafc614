/*
 * Holds a resource id for one layout item of one monitor.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class StartStopCameraCommand : LayoutItemCommand
    {
        public Guid ResourceId { get; set; }
    }
}

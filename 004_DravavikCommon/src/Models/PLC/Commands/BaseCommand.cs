namespace Dravavik.Common.Models.PLC.Commands
{
    /// <summary>
    /// A typed command translated from a <see cref="PLCCommand"/>, aimed at one monitor.
    /// </summary>
    public abstract class BaseCommand
    {
        public int MonitorNumber { get; set; }
        public PLCCommand PLCCommand { get; set; }
    }

    /// <summary>
    /// A command aimed at one layout item (1-based) of one monitor.
    /// </summary>
    public abstract class LayoutItemCommand : BaseCommand
    {
        public int LayoutItemNumber { get; set; }
    }
}

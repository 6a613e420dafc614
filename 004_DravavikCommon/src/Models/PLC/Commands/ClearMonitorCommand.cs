/*
 * A whole-monitor command that carries nothing beyond its monitor number.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class ClearMonitorCommand : BaseCommand
    {
    }
}

/*
 * A whole-monitor command with no fields beyond its monitor number.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class FullScreenCommand : BaseCommand
    {
    }
}

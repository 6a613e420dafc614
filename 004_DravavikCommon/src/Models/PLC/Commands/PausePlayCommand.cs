/*
 * A layout item command that adds no fields beyond monitor and item.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class PausePlayCommand : LayoutItemCommand
    {
    }
}

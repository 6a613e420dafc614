/*
 * Targets one layout item of one monitor and adds no fields.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class StopPTZCommand : LayoutItemCommand
    {
    }
}

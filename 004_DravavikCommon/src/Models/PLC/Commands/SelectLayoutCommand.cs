/*
 * Names a layout by its key for a whole monitor, not an item.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class SelectLayoutCommand : BaseCommand
    {
        public string LayoutKey { get; set; }
    }
}

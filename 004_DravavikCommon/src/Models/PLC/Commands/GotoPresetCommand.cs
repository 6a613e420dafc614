/*
 * Names a preset number for one layout item of one monitor.
 */
namespace Dravavik.Common.Models.PLC.Commands
{
    public class GotoPresetCommand : LayoutItemCommand
    {
        public int PresetNumber { get; set; }
    }
}

/*
 * Turns a GotoPreset PLC command into a GotoPresetCommand by parsing the monitor, layout item and
 * preset numbers from the command's parameters. CanTranslate selects on the operation type, and
 * Translate returns null when any number is invalid.
 */
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class GoToPresetTranslator : IMessageTranslator<GotoPresetCommand>
{
    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.GotoPreset;
    }

    public GotoPresetCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;
        var presetNumberStr = message.GetParams("PresetNumber")?.Value;

        // The operation type is written back onto the incoming message before validation, so the
        // message is marked GotoPreset even when null is returned.
        message.PLCRequestData.OperationType = OperationType.GotoPreset;

        // All three values must parse; layout item and preset must be positive, while the monitor
        // number may be any integer. For example, monitor 0, item 1, preset 3 succeeds, but preset
        // 0 gives null.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0 &&
            int.TryParse(presetNumberStr, out var presetNumber) && presetNumber > 0)
        {
            return new GotoPresetCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, PresetNumber = presetNumber,
                PLCCommand = message
            };
        }

        return null;
    }
}

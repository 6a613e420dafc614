/*
 * Turns a PausePlay PLC command into a PausePlayCommand holding the monitor and layout item
 * numbers. CanTranslate selects on the operation type, and Translate validates the two parameters,
 * returning null when either is invalid.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class PausePlayTranslator : IMessageTranslator<PausePlayCommand>
{
    private IResourceService _resourceService;

    public PausePlayTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.PausePlay;
    }

    public PausePlayCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;

        // Both numbers must parse, and the layout item must be positive. For example, monitor 2,
        // item 0 gives null, and monitor -1, item 1 succeeds.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0)
        {
            return new PausePlayCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, PLCCommand = message
            };
        }

        return null;
    }
}

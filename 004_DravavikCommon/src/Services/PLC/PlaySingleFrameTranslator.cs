/*
 * Turns a PlaySingleFrame PLC command into a PlaySingleFrameCommand holding the monitor, layout
 * item and direction. CanTranslate selects on the operation type, and Translate parses the three
 * parameters, returning null when any is invalid.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class PlaySingleFrameTranslator : IMessageTranslator<PlaySingleFrameCommand>
{
    private IResourceService _resourceService;

    public PlaySingleFrameTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.PlaySingleFrame;
    }

    public PlaySingleFrameCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;
        var directionStr = message.GetParams("Direction")?.Value;

        // Only the layout item is range-checked, and it must be positive. Direction and monitor
        // accept any integer, so direction 0 or -1 passes through, while a non-numeric direction
        // gives null.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0 &&
            int.TryParse(directionStr, out var direction))
        {
            return new PlaySingleFrameCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, Direction = direction,
                PLCCommand = message
            };
        }

        return null;
    }
}

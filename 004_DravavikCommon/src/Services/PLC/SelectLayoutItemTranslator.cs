/*
 * Turns a SelectLayoutItem PLC command into a SelectLayoutItemCommand holding the monitor and
 * layout item numbers. CanTranslate selects on the operation type, and Translate returns null on
 * invalid input.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class SelectLayoutItemTranslator : IMessageTranslator<SelectLayoutItemCommand>
{
    private IResourceService _resourceService;

    public SelectLayoutItemTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.SelectLayoutItem;
    }

    public SelectLayoutItemCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;

        // Both numbers must parse, and the layout item must be positive. For example, item "0" or
        // "x" gives null, and any integer monitor is accepted.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0)
        {
            return new SelectLayoutItemCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, PLCCommand = message
            };
        }

        return null;
    }
}

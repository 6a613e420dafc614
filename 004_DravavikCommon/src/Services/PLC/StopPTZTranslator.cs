/*
 * Turns a StopPTZ PLC command into a StopPTZCommand holding the monitor and layout item numbers.
 * Invalid parameters give null.
 */
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class StopPTZTranslator : IMessageTranslator<StopPTZCommand>
{
    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.StopPTZ;
    }

    public StopPTZCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;
        

        // The monitor may be any integer, and the layout item must be positive. A missing
        // parameter makes TryParse fail and gives null.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0)
        {
            return new StopPTZCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, PLCCommand = message
            };
        }

        return null;
    }
}

/*
 * Turns a PLC command whose operation type is FullScreen into a FullScreenCommand. CanTranslate
 * matches on the operation type, and Translate reads the MonitorNumber parameter and keeps the
 * original message.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Services.PLC;

public class FullScreenTranslator : IMessageTranslator<FullScreenCommand>
{
    private IResourceService _resourceService;

    public FullScreenTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.FullScreen;
    }

    public FullScreenCommand Translate(PLCCommand message)
    {
        // A missing or non-integer MonitorNumber such as "2a" gives null; any integer, including
        // zero or a negative number, is accepted.
        if(int.TryParse(message.GetParams("MonitorNumber")?.Value, out var monitorNumber))
            return new FullScreenCommand{MonitorNumber = monitorNumber ,PLCCommand = message};

        return null;
    }
}

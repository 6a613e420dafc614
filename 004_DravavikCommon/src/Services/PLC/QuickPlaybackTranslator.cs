/*
 * Turns a QuickPlayback PLC command into a QuickPlaybackCommand with monitor, layout item,
 * duration, speed and origin taken from the command's parameters. CanTranslate selects on the
 * operation type, and Translate parses and validates the numbers, returning null when any required
 * one is invalid.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class QuickPlaybackTranslator : IMessageTranslator<QuickPlaybackCommand>
{
    private IResourceService _resourceService;

    public QuickPlaybackTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.QuickPlayback;
    }

    public QuickPlaybackCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;
        var durationStr = message.GetParams("Duration")?.Value;
        var speedStr = message.GetParams("Speed")?.Value;
        var originStr = message.GetParams("Origin")?.Value;

        // The request's operation type stays QuickPlayback, whether or not
        // null is returned.
        message.PLCRequestData.OperationType = OperationType.QuickPlayback;

        // Duration is not part of this check. It is copied as the raw parameter text, so it may be
        // null or non-numeric while the command still succeeds. Speed and origin must parse as any
        // integers, and the layout item must be positive.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0 &&
            int.TryParse(speedStr, out var speed) &&
            int.TryParse(originStr, out var origin))
        {
            return new QuickPlaybackCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, Duration = durationStr, Speed = speed, Origin = origin,
                PLCCommand = message
            };
        }

        return null;
    }
}

/*
 * Turns a StopMonitor PLC command into a StopMonitorCommand holding the monitor and layout item
 * numbers. The constructor keeps the latest layout-resource list pushed by the resource service.
 * CanTranslate selects on the operation type, and Translate returns null when the parameters are
 * invalid.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class StopMonitorTranslator : IMessageTranslator<StopMonitorCommand>
{
    private List<BaseResource> _baseResources;
    private IResourceService _resourceService;

    public StopMonitorTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
        // Each pushed list replaces the stored one, so the field holds the latest list, or null
        // before the first push.
        _resourceService.LayoutResources.Subscribe(v => 
        {
            _baseResources = v;
        });
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.StopMonitor;
    }

    public StopMonitorCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;

        // Both numbers must parse, and the layout item must be positive. For example, monitor 1
        // and item 2 succeed, while item -2 gives null.
        if (int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0)
        {
            return new StopMonitorCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, PLCCommand = message
            };
        }

        return null;
    }
}

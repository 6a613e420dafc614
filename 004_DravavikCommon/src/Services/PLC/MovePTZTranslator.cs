/*
 * Turns a MovePTZ PLC command into a MovePTZCommand holding the monitor, layout item and pan, tilt
 * and zoom speeds. The constructor subscribes to the resource service's layout resources and keeps
 * the latest list. Translate works only from the command's parameters.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class MovePTZTranslator : IMessageTranslator<MovePTZCommand>
{
    private List<BaseResource> _baseResources;
    private IResourceService _resourceService;

    public MovePTZTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
        // Each list pushed by LayoutResources replaces the stored one, so the field holds the
        // latest list, or null until the first push.
        _resourceService.LayoutResources.Subscribe(v => 
        {
            _baseResources = v;
        });
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.MovePTZ;
    }

    public MovePTZCommand Translate(PLCCommand message)
    {
        var monitorNumber = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumber = message.GetParams("LayoutItemNumber")?.Value;
        var panSpeed = message.GetParams("PanSpeed")?.Value;
        var tiltSpeed = message.GetParams("TiltSpeed")?.Value;
        var zoomSpeed = message.GetParams("ZoomSpeed")?.Value;

        // All five values must parse as integers and the layout item must be positive. The speeds
        // are not range-checked, so a PanSpeed of -5 or 0 passes through unchanged.
        if (int.TryParse(monitorNumber, out var monitorNumberInt) && int.TryParse(layoutItemNumber, out var layoutItemNumberInt) && layoutItemNumberInt > 0 &&
            int.TryParse(panSpeed, out var panSpeedInt) && int.TryParse(tiltSpeed, out var tiltSpeedInt) && int.TryParse(zoomSpeed, out var zoomSpeedInt))
        {
            return new MovePTZCommand
            {
                MonitorNumber = monitorNumberInt, LayoutItemNumber = layoutItemNumberInt, PanSpeed = panSpeedInt, TiltSpeed = tiltSpeedInt, ZoomSpeed = zoomSpeedInt,
                PLCCommand = message
            };
        }

        return null;
    }
}

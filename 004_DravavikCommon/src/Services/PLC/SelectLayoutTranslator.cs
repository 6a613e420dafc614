/*
 * Turns a SelectLayout PLC command into a SelectLayoutCommand by mapping a layout shortcut number
 * to a layout resource's Id. The constructor keeps the latest layout-resource list pushed by the
 * resource service, and Translate searches that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services.PLC;

public class SelectLayoutTranslator : IMessageTranslator<SelectLayoutCommand>
{
    private List<BaseResource> _baseResources;
    private IResourceService _resourceService;

    public SelectLayoutTranslator(IResourceService resourceService)
    {
        _resourceService = resourceService;
        // Each pushed list replaces the stored one; until the first push the list is null, and
        // Translate returns null.
        _resourceService.LayoutResources.Subscribe(v => 
        {
            _baseResources = v;
        });
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.SelectLayout;
    }

    public SelectLayoutCommand Translate(PLCCommand message)
    {
        try
        {
            var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
            var layoutNumberStr = message.GetParams("LayoutNumber")?.Value;
            // The operation type is written back onto the message before validation, so it stays
            // SelectLayout even when null is returned.
            message.PLCRequestData.OperationType = OperationType.SelectLayout;
            if (_baseResources != null && int.TryParse(monitorNumberStr, out var monitorNumberInt) && int.TryParse(layoutNumberStr, out var layoutNumberInt))
            {
                
                    // If several resources share the shortcut number, the last one wins. For
                    // example, with shortcut 4 on two layouts, the later layout's Id becomes
                    // LayoutKey. No match gives null.
                    var resource = _baseResources.LastOrDefault(v => v.ShortcutNumber == layoutNumberInt);
                    return resource == null ? null : new SelectLayoutCommand { MonitorNumber = monitorNumberInt, LayoutKey = resource.Id.ToString(), PLCCommand = message };
            }
        }
        catch (Exception)
        {
        }
        return null; 
    }
}

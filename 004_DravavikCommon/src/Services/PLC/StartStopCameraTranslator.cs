/*
 * Turns a PLC command into a StartStopCameraCommand: CanTranslate accepts only SelectResource
 * operations, and Translate parses three text parameters and looks the resource number up in a
 * shortcut list. The resource service's stream keeps that list current. Translate returns null
 * whenever a step fails.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Services.PLC;

/// <summary>
/// Maps a SelectResource request's resource shortcut number to the Id of that resource, for one
/// layout item on one monitor.
/// </summary>
public class StartStopCameraTranslator : IMessageTranslator<StartStopCameraCommand>
{
    private List<ResourceShortcut> _resourceShortcuts;

    public StartStopCameraTranslator(IResourceService resourceService)
    {
        // Each list the stream pushes replaces the field. Until the first list arrives the field
        // is null and Translate returns null.
        resourceService.ResourceShortcutStream.Subscribe(v => _resourceShortcuts = v);
    }

    public bool CanTranslate(PLCCommand message)
    {
        return message.PLCRequestData.OperationType == OperationType.SelectResource;
    }

    public StartStopCameraCommand Translate(PLCCommand message)
    {
        var monitorNumberStr = message.GetParams("MonitorNumber")?.Value;
        var layoutItemNumberStr = message.GetParams("LayoutItemNumber")?.Value;
        var resourceNumberStr = message.GetParams("ResourceNumber")?.Value;

        // Text that doesn't parse, or a layout item number of 0 or less, rejects the command; the
        // monitor number gets no range check.
        if (_resourceShortcuts != null && int.TryParse(monitorNumberStr, out var monitorNumber) &&
            int.TryParse(layoutItemNumberStr, out var layoutItemNumber) && layoutItemNumber > 0 &&
            long.TryParse(resourceNumberStr, out var resourceNumber))
        {
            // With duplicate shortcut numbers the last entry in the list wins, and no match gives
            // null.
            var shortcut = _resourceShortcuts.LastOrDefault(v => v.ShortcutNumber == resourceNumber);
            return shortcut == null ? null : new StartStopCameraCommand
            {
                MonitorNumber = monitorNumber, LayoutItemNumber = layoutItemNumber, ResourceId = shortcut.ResourceId,
                PLCCommand = message
            };
        }

        return null;
    }
}

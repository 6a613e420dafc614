/*
 * Search tab entry for the events framework. It registers its audit category when built, logs an
 * audit click record on tab click, and sets its header, icon and tab position 3 in Initialize.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common;
using Dravavik.Common.UI.Helpers;
using Dravavik.Search.Helpers;

namespace Dravavik.Search.ViewModels;

internal class EventsFrameworkVm : SearchVm
{
    public EventsFrameworkVm()
    {
        _auditLogger.Register("Search_EventsFramework");
    }
    
    public override async void LogClick()
    {
        try
        {
            // Because the method is async void, only cancellation is swallowed; any other
            // exception propagates out of the method.
            await _auditLogger.Log("Search_EventsFramework", "EventsFramework", nameof(LoggerActionStatus.Click), $"Clicked to: eventsframework");
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        { }
    }

    public override void Initialize()
    {
        Header = ResourceKeys.EventsFrameworkSearch;
        IconKey = IconKeys.EventsFrameworkSearch;
        Order = 3;
    }

    public override void Logout()
    {
    }
}

/*
 * Exports search results as HTML or Excel. An alarm export takes the request together with
 * resources, cached alarms and events, while an event export takes only the request. Every method
 * is async and returns a plain Task.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.Contracts;

public interface IEventAlarmExportService
{
    Task ExportHtmlAsync(
        AlarmSearchRequest alarmSearchRequest,
        IReadOnlyList<ResourceModel> resources,
        List<AlarmSearchModel> cachedAlarms,
        List<EventModel> eventModels);

    Task ExportExcelAsync(
        AlarmSearchRequest alarmSearchRequest,
        IReadOnlyList<ResourceModel> resources,
        List<AlarmSearchModel> cachedAlarms,
        List<EventModel> eventModels);
        
    Task ExportHtmlAsync(EventSearchRequest eventSearchRequest);

    Task ExportExcelAsync(EventSearchRequest eventSearchRequest);
}

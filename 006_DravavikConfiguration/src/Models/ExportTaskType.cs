/*
 * Export scopes, AllData or EventBase; AllData is the default value.
 */
namespace Dravavik.Configuration.Models
{
    public enum ExportTaskType
    {
        AllData,
        EventBase
    }
}

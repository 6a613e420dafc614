/*
 * Lists five action kinds, numbered 0 to 4 in declaration order.
 */
namespace Dravavik.Common.Models
{
    public enum FabricAction
    {
        UpdateMonitoringState,
        ExportOperation,
        ExportAction,
        Save,
        Send
    }
}

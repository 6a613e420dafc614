/*
 * Declares monitor operations: updating a monitor returns a ResourceModel, deleting takes a string
 * id, and reloading takes a VmdcStatePayload.
 */
using System.Threading.Tasks;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;

namespace Dravavik.Configuration.Contracts
{
    public interface IConfigMonitorService
    {
        Task<ResourceModel> UpdateMonitor(MonitorInfoRequest monitorInfo);
        Task<bool> DeleteMonitor(string id);
        Task<bool> ReloadMonitor(VmdcStatePayload data);
    }
}

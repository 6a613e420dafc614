/*
 * Exposes a PLCCommand stream, async queries for device options and interface data, a Connect that
 * reports a bool, and calls to save interfaces and a user, set SendToAllClient, and clear
 * resources.
 */
using Dravavik.Common.Models.PLC;
using Dravavik.Common.Models.PLC.Commands;

namespace Dravavik.Common.Contracts.PLC
{
    public interface IPLCService
    {
        IObservable<PLCCommand> CommandStream { get; }
        Task<DeviceOptions> GetDeviceOptions();
        Task<List<PLCInterfaceData>> GetInterfaceData();
        Task<bool> Connect();
        void ClearResources();
        void Save(List<PLCInterfaceData> plcInterfaces);
        Task SaveUser(string userName, string password);
        void SendToAllClient(bool isSendToAllClient);
    }
}

/*
 * Describes a device with a settable active flag, a PLCType, and PLCCommand values from
 * GetCommandStream.
 */
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Services.PLC.Devices;

namespace Dravavik.Common.Contracts.PLC
{
    public interface IPLCDevice
    {
        bool IsActive { get; set; }
        PLCType PLCType { get; }
        IObservable<PLCCommand> GetCommandStream();        
    }
}

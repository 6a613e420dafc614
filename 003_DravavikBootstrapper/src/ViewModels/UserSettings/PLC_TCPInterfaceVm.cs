/*
 * Editor for a TCP PLC interface. It exposes the port of the wrapped PLCInterfaceData and supports
 * JSON-based cloning, port-based equality and a positive-port check.
 */
using System;
using Newtonsoft.Json;
using Dravavik.Common.Models.PLC;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class PLC_TCPInterfaceVm : PLCInterfaceVm<PLCTcp>
    {
        #region Implementation

        [JsonIgnore]
        public int Port
        {
            get
            {
                // Reading a zero port writes ReferenceType.Tcp.MinPort into the data, so this
                // getter changes state and needs ReferenceType set in that case. A missing
                // PLCInterface or Tcp yields 0.
                if (PLCInterface?.Tcp?.Port == 0) 
                {
                    PLCInterface.Tcp.Port = ReferenceType.Tcp.MinPort;
                }
                return PLCInterface?.Tcp?.Port ?? 0;
            }
            set
            {
                // Writes are ignored when there is no Tcp section to hold the port.
                if (PLCInterface?.Tcp is not null)
                {
                    PLCInterface.Tcp.Port = value;
                    RaisePropertyChanged(nameof(Port));          
                }
            }
        }
        public override object Clone()
        {
            // This is a deep copy. Port is JsonIgnore but is stored inside PLCInterface, so it is
            // still copied.
            return  JsonConvert.DeserializeObject<PLC_TCPInterfaceVm>(JsonConvert.SerializeObject(this));
        }

        public override bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                // Unlike the base type, null or a non-TCP editor counts as unequal. Two TCP
                // editors on the same port count as equal, and the settings page treats them as
                // duplicates.
                return false;
            }

            if ((other as PLC_TCPInterfaceVm) is not { } tcpInterfaceVm)
            {
                return false;
            }

            return Port.Equals(tcpInterfaceVm.Port);
        }

        public override bool Validate()
        {
            // When PLCInterface is null, Port reads as 0, so the first test already fails.
            if (Port <= 0 || PLCInterface == null)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}

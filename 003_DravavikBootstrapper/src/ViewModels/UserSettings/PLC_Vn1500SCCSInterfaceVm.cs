/*
 * Edits the TCP port of a Vn1500SCCS PLC entry. A port of 0 is replaced on read by the reference
 * type's MinPort. Clone is a JSON round trip, Equals compares only ports, and Validate needs a
 * positive port and interface data.
 */
using Newtonsoft.Json;

using Dravavik.Common.Models.PLC;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// PLC TCP Interface ViewModel
    /// </summary>
    public class PLC_Vn1500SCCSInterfaceVm : PLCInterfaceVm<Vn1500SCCS>
    {
        /// <summary>
        /// The port
        /// </summary>
        [JsonIgnore]
        public int Port
        {
            get
            {
                // A port of 0 counts as unset. For example, with MinPort 5000 a fresh port reads
                // as 5000, and this write raises no change notification.
                if (PLCInterface?.Tcp?.Port == 0)
                {
                    PLCInterface.Tcp.Port = ReferenceType.Tcp.MinPort;
                }

                // A missing Tcp object reads as 0, which Validate rejects.
                return PLCInterface?.Tcp?.Port ?? 0;
            }
            set
            {
                if (PLCInterface?.Tcp != null)
                {
                    PLCInterface.Tcp.Port = value;

                    RaisePropertyChanged(nameof(Port));
                }
            }
        }

        public override object Clone()
        {
            string serialized = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<PLC_Vn1500SCCSInterfaceVm>(serialized);
        }

        public override bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                return false;
            }

            if (other is not PLC_Vn1500SCCSInterfaceVm)
            {
                return false;
            }

            var otherPLCInterfaceVm = other as PLC_Vn1500SCCSInterfaceVm;

            // Only the port is compared, and both sides are read through the getter, so each may
            // first be defaulted to its MinPort.
            if (Port.Equals(otherPLCInterfaceVm.Port))
            {
                return true;
            }

            return false;
        }

        public override bool Validate()
        {
            if (Port <= 0 || PLCInterface == null)
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Edits the USB port of a VnKeypad PLC entry. Port reads and writes PLCInterface.Usb.Port, and on
 * first read creates the USB object with the first port the reference type offers. Ports lists
 * those offers or a new empty list. Clone is a JSON round trip, Equals compares only the port, and
 * Validate needs interface data and at least one offered port.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;

using Dravavik.Common.Models.PLC;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// PLC USB Interface ViewModel
    /// </summary>
    public class PLC_VnKeypadInterfaceVm : PLCInterfaceVm<VnKeypad>
    {
        /// <summary>
        /// The port
        /// </summary>
        [JsonIgnore]
        public int Port
        {
            get
            {

                if (PLCInterface?.Usb == null)
                {
                    PLCInterface.Usb = new UsbPort();
                    // For example, offered ports [3, 4] give 3, and an empty offer list gives 0.
                    PLCInterface.Usb.Port = ReferenceType.Usb.Port.FirstOrDefault();
                }

                return PLCInterface.Usb.Port;
            }
            set
            {
                // A write before the first read finds no USB object and is dropped.
                if (PLCInterface?.Usb != null)
                {
                    PLCInterface.Usb.Port = value;

                    RaisePropertyChanged(nameof(Port));
                }
            }
        }

        /// <summary>
        /// The Ports
        /// </summary>
        [JsonIgnore]
        public List<int> Ports => ReferenceType.Usb?.Port ?? new List<int>();


        public override object Clone()
        {
            string serialized = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<PLC_VnKeypadInterfaceVm>(serialized);
        }

        public override bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                return false;
            }

            if (other is not PLC_VnKeypadInterfaceVm)
            {
                return false;
            }

            var otherPLCInterfaceVm = other as PLC_VnKeypadInterfaceVm;

            // Two keypad entries on the same port are equal whatever else their interface data
            // holds.
            if (Port.Equals(otherPLCInterfaceVm.Port))
            {
                return true;
            }

            return false;
        }

        public override bool Validate()
        {
            // The selected port is not checked against Ports; only a non-empty offer list is
            // required.
            if (PLCInterface == null ||
                Ports.Count == 0)
            {
                return false;
            }

            return true;
        }
    }
}

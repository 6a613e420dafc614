/*
 * Edits the serial settings of one PLC interface entry. Each Selected* property reads or writes
 * one field of PLCInterface.Serial. The option lists for baud rate, data bits, parity, ports and
 * stop bits come from the reference type's serial description, falling back to new empty lists. On
 * first read the serial object is created and filled with the first entry of each list. Clone is a
 * JSON round trip, Equals compares the five selections, and Validate requires interface data and
 * non-empty option lists.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;

using Dravavik.Common.Models.PLC;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// PLC Serial Interface ViewModel
    /// </summary>
    public class PLC_SerialInterfaceVm : PLCInterfaceVm<PLCSerial>
    {
        /// <summary>
        /// The selected baud rate
        /// </summary>
        [JsonIgnore]
        public int SelectedBaudRate
        {
            // Reading has a side effect: the first read of any Selected* property creates the
            // serial object with defaults.
            get
            {
                InitSerialObjectIfNull();

                return PLCInterface.Serial.BaudRate;
            }
            set
            {
                // A write made before the serial object exists is dropped, and no change is raised
                // for it.
                if (PLCInterface?.Serial != null)
                {
                    PLCInterface.Serial.BaudRate = value;

                    RaisePropertyChanged(nameof(SelectedBaudRate));
                }

            }
        }

        /// <summary>
        /// The selected PLC data bits
        /// </summary>
        [JsonIgnore]
        public int SelectedDataBit
        {
            get
            {
                InitSerialObjectIfNull();

                return PLCInterface.Serial.DataBits;
            }
            set
            {
                if (PLCInterface?.Serial != null)
                {
                    PLCInterface.Serial.DataBits = value;

                    RaisePropertyChanged(nameof(SelectedDataBit));
                }
            }
        }

        /// <summary>
        /// The selected PLC parity
        /// </summary>
        [JsonIgnore]
        public string SelectedParity
        {
            get
            {
                InitSerialObjectIfNull();

                return PLCInterface.Serial.Parity;
            }
            set
            {
                if (PLCInterface?.Serial != null)
                {
                    PLCInterface.Serial.Parity = value;

                    RaisePropertyChanged(nameof(SelectedParity));
                }
            }
        }

        /// <summary>
        /// The selected PLC serial port
        /// </summary>
        [JsonIgnore]
        public int SelectedPort
        {
            get
            {
                InitSerialObjectIfNull();

                return PLCInterface.Serial.Port;
            }
            set
            {
                if (PLCInterface?.Serial != null)
                {
                    PLCInterface.Serial.Port = value;

                    RaisePropertyChanged(nameof(SelectedPort));
                }
            }
        }

        /// <summary>
        /// The selected PLC Stop Bit
        /// </summary>
        [JsonIgnore]
        public string SelectedStopBit
        {
            get
            {
                InitSerialObjectIfNull();

                return PLCInterface.Serial.StopBits;
            }
            set
            {
                if (PLCInterface?.Serial != null)
                {
                    PLCInterface.Serial.StopBits = value;

                    RaisePropertyChanged(nameof(SelectedStopBit));
                }
            }
        }

        private void InitSerialObjectIfNull()
        {
            // Only a missing Serial is filled in, and PLCInterface itself must already be set.
            if (PLCInterface?.Serial == null)
            {
                PLCInterface.Serial = new SerialPort();
                // Each default is the first option, or 0 or null when a list is empty; for
                // example, BaudRate [9600, 19200] gives 9600.
                PLCInterface.Serial.DataBits = DataBits.FirstOrDefault();
                PLCInterface.Serial.Parity = Parity.FirstOrDefault();
                PLCInterface.Serial.Port = Ports.FirstOrDefault();
                PLCInterface.Serial.StopBits = StopBits.FirstOrDefault();
                PLCInterface.Serial.BaudRate = BaudRate.FirstOrDefault();
            }
        }

        /// <summary>
        /// The BaudRate
        /// </summary>
        [JsonIgnore]
        public List<int> BaudRate => ReferenceType.Serial?.BaudRate ?? new List<int>();
        /// <summary>
        /// The DataBits
        /// </summary>
        [JsonIgnore]
        public List<int> DataBits => ReferenceType.Serial?.DataBits ?? new List<int>();
        /// <summary>
        /// The Parity
        /// </summary>
        [JsonIgnore]
        public List<string> Parity => ReferenceType.Serial?.Parity ?? new List<string>();
        /// <summary>
        /// The Ports
        /// </summary>
        [JsonIgnore]
        public List<int> Ports => ReferenceType.Serial?.Port ?? new List<int>();
        /// <summary>
        /// The Stop bits
        /// </summary>
        [JsonIgnore]
        public List<string> StopBits => ReferenceType.Serial?.StopBits ?? new List<string>();


        public override object Clone()
        {
            // The Selected* and option-list properties are excluded from JSON, so the copy holds
            // only what the base type's serialized members carry.
            string serialized = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<PLC_SerialInterfaceVm>(serialized);
        }

        public override bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                return false;
            }

            // Another concrete view model type is never equal.
            if (other is not PLC_SerialInterfaceVm)
            {
                return false;
            }

            var otherPLC_SerialInterface = other as PLC_SerialInterfaceVm;

            // Reading through the getters may first give either side a default serial object. For
            // example, two new entries whose lists all start with the same values compare equal.
            if (SelectedBaudRate.Equals(otherPLC_SerialInterface.SelectedBaudRate) &&
                SelectedDataBit.Equals(otherPLC_SerialInterface.SelectedDataBit) &&
                string.Equals(SelectedParity, otherPLC_SerialInterface.SelectedParity) &&
                SelectedPort.Equals(otherPLC_SerialInterface.SelectedPort) &&
                string.Equals(SelectedStopBit, otherPLC_SerialInterface.SelectedStopBit))
            {

                return true;

            }

            return false;
        }

        public override bool Validate()
        {
            // Only the presence of data and options is checked; the chosen values are not matched
            // against the lists.
            if (PLCInterface == null ||
                BaudRate.Count == 0 ||
                DataBits.Count == 0 ||
                Parity.Count == 0 ||
                Ports.Count == 0 ||
                StopBits.Count == 0)
            {
                return false;
            }

            return true;
        }
    }
}

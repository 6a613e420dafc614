/*
 * Model for a license plate recognition partner event. Three vehicle fields fall back to "N/A"
 * when unset, and four display fields are left out of System.Text.Json input and output.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Models.Notifications
{
    public class LPRPartnerEvent
    {
        public LPRPartnerType LPRType { get; set; }
        public string CamResourceId { get; set; }
        public string CamName { get; set; }
        public string PlateNumber { get; set; }
        public string ImagePath { get; set; }
        public string CutImagePath { get; set; }
        public int CountryId { get; set; }
        public string Country { get; set; }
        public string Provience { get; set; }

        /// <summary>
        /// Backing stores for the three vehicle getters below. As private auto-properties they hold
        /// whatever was last set, including null or blank values.
        /// </summary>
        private string _vehicleVendorName { get; set; }
        private string _vehicleClass { get; set; }
        private string _vehicleColor { get; set; }

        /// <summary>
        /// The getter returns "N/A" for a null, empty or whitespace-only value, so a blank vendor
        /// becomes "N/A" when read back or serialized, while the setter stores the value unchanged.
        /// For example, setting "  " reads as "N/A" and setting "X" reads as "X". VehicleClass and
        /// VehicleColor follow the same rule.
        /// </summary>
        public string VehicleVendorName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_vehicleVendorName))
                {
                    return "N/A";
                }

                return _vehicleVendorName;
            }
            set { _vehicleVendorName = value; }
        }

        public string VehicleClass
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_vehicleClass))
                {
                    return "N/A";
                }

                return _vehicleClass;
            }
            set { _vehicleClass = value; }
        }
        public string VehicleColor
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_vehicleColor))
                {
                    return "N/A";
                }

                return _vehicleColor;
            }
            set { _vehicleColor = value; }
        }
        public string PlateType { get; set; }
        public double Confidence { get; set; }

        /// <summary>
        /// Read and written through DateTimeZoneConverter, a System.Text.Json converter from the
        /// project's Helpers namespace.
        /// </summary>
        [JsonConverter(typeof(DateTimeZoneConverter))]
        public DateTime DetectionDateTime { get; set; }

        public double GPSLattitude { get; set; }
        public double GPSLongitude { get; set; }
        public int LocationID { get; set; }
        public Guid SourceId { get; set; }
        /// <summary>
        /// System.Text.Json's JsonIgnore keeps these four out of that serializer's input and
        /// output.
        /// </summary>
        [JsonIgnore]
        public string EventLabel { get; set; }
        [JsonIgnore]
        public string CameraLabel { get; set; }
        [JsonIgnore]
        public string ImageURI { get; set; }
        [JsonIgnore]
        public string CutImageURI { get; set; }
    }

}

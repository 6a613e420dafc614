/*
 * Splits an output into panel data and settings, mirroring the input model and sharing its
 * VaxIOSettingsModel.
 */
namespace Dravavik.Common.Models
{
    public class VaxOutputModel
    {
        public VaxOutputData VaxOutputData { get; set; }
        public VaxOutputSettings VaxOutputSettings { get; set; }
    }

    /// <summary>
    /// Unlike the input data, ParentName and ParentPanelMac are typed object here, so they accept
    /// any value.
    /// </summary>
    public class VaxOutputData
    {
        public int CustomerId { get; set; }
        /// <summary>
        /// Relay usage is held twice, as a default value and as a current value in RelayUsageVal,
        /// both plain ints.
        /// </summary>
        public int DefaultRelayUsageVal { get; set; }
        public bool DoNotReportEvents { get; set; }
        public int DoorIndex { get; set; }
        public bool GlobalExternalBuzzer { get; set; }
        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }
        public int Id { get; set; }
        public int IndexOnPanel { get; set; }
        public bool IsNormallyClosed { get; set; }
        public string Name { get; set; }
        public object ParentName { get; set; }
        public int ParentPanelId { get; set; }
        public object ParentPanelMac { get; set; }
        public int RelayUsageVal { get; set; }
    }

    public class VaxOutputSettings
    {
        public VaxIOSettingsModel IOSettings { get; set; }
        public string Status { get; set; }
    }
}

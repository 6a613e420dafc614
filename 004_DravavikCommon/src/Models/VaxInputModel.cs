/*
 * Splits an input into its panel data and its settings. The settings wrap a VaxIOSettingsModel,
 * and the output settings use that same class, so any change to it affects both inputs and
 * outputs.
 */
using System;

namespace Dravavik.Common.Models
{
    public class VaxInputModel
    {
        public VaxInputDataModel VaxInputData { get; set; }
        public VaxInputSettingsModel VaxInputSettings { get; set; }
    }

    public class VaxInputDataModel
    {
        public int CustomerId { get; set; }
        public bool DoNotReportEvents { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Position of the input on its parent panel, kept alongside the parent panel's id, name
        /// and Mac.
        /// </summary>
        public int IndexOnPanel { get; set; }
        public int InputUsageVal { get; set; }
        public bool IsInverted { get; set; }
        public bool IsSupervised { get; set; }
        public string Name { get; set; }
        public string ParentName { get; set; }
        public int ParentPanelId { get; set; }
        public string ParentPanelMac { get; set; }

    }

    public class VaxInputSettingsModel
    {
        public VaxIOSettingsModel IOSettings { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Delay and IdleState are kept as strings, while the door link is a Guid and NumericId is an
    /// int.
    /// </summary>
    public class VaxIOSettingsModel
    {
        public string Mode { get; set; }
        public string Delay { get; set; }
        public string IdleState { get; set; }
        public bool Visible { get; set; }
        public string Description { get; set; }
        public Guid DoorResourceId { get; set; }
        public int NumericId { get; set; }
        public string Name { get; set; }
    }
}

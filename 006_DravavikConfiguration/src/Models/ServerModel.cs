/*
 * AddResponseModel returns a new Guid Id. The upgrade models name a setup file and either flag
 * pushing it to NVRs or list the target NVR Guids.
 */
using System;

namespace Dravavik.Configuration.Models
{
    public class AddResponseModel
    {
        public Guid Id { get; set; }
    }

    public class UpgradeversionModel
    {
        public string SetupFileName { get; set; }
        public bool PushUpgradeToNvrs { get; set; }
    } 

    public class UpgradeNvrModel
    {
        public string SetupFileName { get; set; }
        public Guid[] NvrIds { get; set; }
    }
}

namespace Dravavik.Common.Models.NVR
{
    public enum VolumeType
    {
        /// <summary>
        /// Alphabetical with implicit numbers; Unknown is last, not zero.
        /// </summary>
        CDRom,
        Fixed,
        Network,
        NoRootDirectory,
        Ram,
        Removable,
        Unknown,
        // Appended for the Configuration module (006), which names these.
        Cloud,
        Getlocal,
        NAS
    }
}

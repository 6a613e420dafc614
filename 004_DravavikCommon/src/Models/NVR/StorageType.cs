namespace Dravavik.Common.Models.NVR
{
    public enum StorageType
    {
        /// <summary>
        /// Archiving is zero; Unknown is last, so a default value is not Unknown.
        /// </summary>
        Archiving,
        Recording,
        Unknown,
        // Appended for the Configuration module (006), which names these.
        VMS
    }

}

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
        // The Configuration module (006) uses these.
        VMS
    }

}

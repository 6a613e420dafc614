namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
    /// <summary>
    /// This enum specifies the different types of Archive Drive.
    /// </summary>
    public enum ArchiveDriveType
    {
        /// <summary>
        /// Values are explicit, so they must not change when members are added or reordered.
        /// </summary>
        Drive = 0,
        Folder = 1,
        Cloud = 2
    }
}

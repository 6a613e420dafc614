/*
 * NVR volume drive kinds; names echo System.IO.DriveType but numbers differ, and Cloud, Getlocal,
 * NAS follow Unknown as 7, 8, 9.
 */
namespace Dravavik.Common.Models.NVR
{
    public enum VolumeType
    {
        CDRom,
        Fixed,
        Network,
        NoRootDirectory,
        Ram,
        Removable,
        Unknown,
        // The Configuration module (006) uses these.
        Cloud,
        Getlocal,
        NAS
    }
}

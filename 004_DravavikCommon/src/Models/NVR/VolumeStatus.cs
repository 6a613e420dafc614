/*
 * NVR volume states; Initializing is 0, so an unset value reads as Initializing.
 */
namespace Dravavik.Common.Models.NVR
{
    public enum VolumeStatus
    {
        Initializing,
        MissingStorageData,
        MissingVolume,
        Ok
    }
}

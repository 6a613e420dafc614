namespace Dravavik.Common.Models.App.UserSettings.Enums;

/// <summary>
/// JPG is zero, which is why a default-initialized setting gives JPG.
/// </summary>
public enum SnapshotFileFormat
{
    JPG, // Should be default value
    PNG,
    TIFF
}

namespace Dravavik.Common.Models;

/// <summary>
/// Enum for the position of the camera's mounting location. 
/// </summary>
public enum MountPosType
{
    /// <summary>
    /// Wall is zero, the value a default-initialized field holds.
    /// </summary>
    Wall,
    Ceiling,
    Ground
}

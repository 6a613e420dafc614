namespace Dravavik.Common.Models;

/// <summary>
/// Enum specifying masking type.
/// </summary>
public enum MaskType
{
    /// <summary>
    /// SolidColor is zero and is the default for an unset field.
    /// </summary>
    SolidColor,
    Pixels,
    Recognition
}

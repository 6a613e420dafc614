namespace Dravavik.Common.Models.Resources;

public enum RedundantType
{
    /// <summary>
    /// None is zero and is the default.
    /// </summary>
    None,
    Redundant
}

namespace Dravavik.Common.Models.Resources;

public enum RedundantType
{
    /// <summary>
    /// None is zero and is the default.
    /// </summary>
    None,
    Redundant,
    WarmStandby,
    // Appended for the Configuration module (006), which names these.
    Slave
}

namespace Dravavik.Common.Models.Resources;

public enum RedundantType
{
    /// <summary>
    /// None is zero and is the default.
    /// </summary>
    None,
    Redundant,
    WarmStandby,
    // The Configuration module (006) uses these.
    Slave
}

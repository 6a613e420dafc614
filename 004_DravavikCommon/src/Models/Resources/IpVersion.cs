namespace Dravavik.Common.Models.Resources;

/// <summary>
/// Addressing version.
/// </summary>
public enum IpVersion
{
    /// <summary>
    /// Same order as Configuration.Version, so numbers match between them.
    /// </summary>
    IPv4,
    IPv6,
    Unknown
}

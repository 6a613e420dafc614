/*
 * Three values; IPv4 is the enum's default (zero) value.
 */
namespace Dravavik.Common.Models
{
    public enum ServerVersion
    {
        IPv4,
        IPv6,
        Unknown
    }
}

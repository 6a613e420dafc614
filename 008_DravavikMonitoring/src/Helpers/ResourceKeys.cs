/*
 * Declares two string constants used as resource key names.
 */
namespace Dravavik.Monitoring.Helpers;

public class ResourceKeys
{
    public const string View = "View";
    public const string VMDC = "VMDC";
}

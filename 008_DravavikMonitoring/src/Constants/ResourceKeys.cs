/*
 * Groups three string constants; AlarmsTab's value is Alarms, not its member name.
 */
namespace Dravavik.Monitoring.Constants;
public static class ResourceKeys
{
    public const string Monitoring = "Monitoring";
    public const string View = "View";
    public const string AlarmsTab = "Alarms";
}

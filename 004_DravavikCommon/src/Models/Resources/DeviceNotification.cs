namespace Dravavik.Common.Models.Resources;

/// <summary>
/// The payload of a device-added notification.
/// </summary>
public class DeviceNotification
{
    public string Name { get; set; }
    public DeviceNotificationData Data { get; set; }
}

public class DeviceNotificationData
{
    public Device Device { get; set; }
}

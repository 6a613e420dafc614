using Dravavik.Common.Models;

namespace Dravavik.Common.Helpers;

public static class TreeResourceHelper
{
    /// <summary>
    /// Whether a resource of this type is listed in the resource tree. Layouts, resource groups,
    /// recorders, alarm monitors and the allowed-content kinds are not.
    /// </summary>
    public static bool IsValidResource(this ResourceType resourceType)
    {
        switch (resourceType)
        {
            case ResourceType.Layout:
            case ResourceType.ResourceGroup:
            case ResourceType.NVR:
            case ResourceType.AlarmMonitor:
            case ResourceType.Form:
            case ResourceType.PointerLock:
            case ResourceType.PopUp:
            case ResourceType.SameOrigin:
            case ResourceType.Script:
            case ResourceType.TopNavigation:
                return false;
            default:
                return true;
        }
    }
}

/*
 * Declares two enums numbered from zero, so Unknown and Home are their default values.
 */
namespace Dravavik.Dashboard.ViewModels
{
    public enum ConfigType
    {
        Unknown,
        CameraAndDevices
    }
    public enum ContentType
    {
        Home,
        AppServer,
        Nvr,
        Device,
        Gateway,
        Security,
        Activity
    };
}

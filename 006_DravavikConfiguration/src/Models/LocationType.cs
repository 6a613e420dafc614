/*
 * Storage location kind, a drive or a folder; Drive is the default.
 */
namespace Dravavik.Configuration.Models
{
    public enum LocationType
    {
        Drive,
        Folder
    }
}

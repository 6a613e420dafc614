/*
 * Holds the resource key that VaxModuleVm uses for its module header.
 */
namespace Dravavik.Vax.Constants
{
    public static class ResourceKeys
    {
        public static string Vax = "VAX";
    }
}

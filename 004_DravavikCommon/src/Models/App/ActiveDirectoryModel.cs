/*
 * Holds one directory entry's id, name, Uri string and an active flag, all as plain settable
 * properties.
 */
namespace Dravavik.Common.Models.App
{
    public class ActiveDirectoryModel
    {
        public bool Active { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }
    }
}

/*
 * Describes one icon choice for a resource: its name, type, path, default source and owning
 * resource id, all kept as strings.
 */
using System;

namespace Dravavik.Common.Models
{
    public class ChangeIcon
    {
        public string DefaultSrc { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string ResourceId { get; set; }
        public string Type { get; set; }
    }
}

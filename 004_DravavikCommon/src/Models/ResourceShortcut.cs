/*
 * Pairs a resource's id, name and kind with its optional shortcut number.
 */
namespace Dravavik.Common.Models;

public class ResourceShortcut
{
    public string Name { get; set; }
    public Guid ResourceId { get; set; }
    public long? ShortcutNumber { get; set; }
    public ResourceType ResourceModelType { get; set; }
}

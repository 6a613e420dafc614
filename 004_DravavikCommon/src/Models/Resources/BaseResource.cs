namespace Dravavik.Common.Models.Resources;

/// <summary>
/// The common part of a resource: what the layouts API returns.
/// </summary>
public class BaseResource
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public int? ShortcutNumber { get; set; }
    public LayoutItem[] LayoutItems { get; set; }
}

/*
 * Holds a partner's name, enabled flag and string fields for resource type, server type and value.
 */
namespace Dravavik.Configuration.ViewModels.Advanced;

public class PartnerModel
{
    public bool IsEnabled { get; set; }

    public string? Name { get; set; }

    public string? ResourceType { get; set; }

    public string? ServerType { get; set; }

    public string? Value { get; set; }
}

namespace Dravavik.Common.Models;

/// <summary>
/// The text shown to users for an enum value.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DisplayNameAttribute(string displayName) : Attribute
{
    public string DisplayName { get; } = displayName;
}

/// <summary>
/// The resource type an enum value stands for.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ResourceTypeAttribute(ResourceType resourceType) : Attribute
{
    public ResourceType ResourceType { get; } = resourceType;
}

/// <summary>
/// The icon kind an enum value is shown with.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ResourceIconAttribute(StreamType streamType) : Attribute
{
    public StreamType StreamType { get; } = streamType;
}

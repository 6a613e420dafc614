using Dravavik.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Dravavik.Configuration.Models;

/// <summary>
/// Base class representing properties common to all resource groups.
/// </summary>
public class GroupHierarchyModelBase
{
    /// <summary>
    /// Gets or sets the unique identifier for the resource group.
    /// </summary>
    public Guid? Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the resource group.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the order of the resource group in the hierarchy.
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the parent resource group.
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// Gets or sets the resource group item identifier
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Guid? ResourceGroupItemId { get; set; }

    /// <summary>
    /// Gets or sets the operation type associated with the resource group item.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public GroupOperationType? OperationType { get; set; }

    /// <summary>
    /// Gets or sets the type of the resource group item.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ResourceType Type { get; set; }
}

/// <summary>
/// Represents an individual node in the resource group hierarchy.
/// </summary>
public class GroupHierarchyModel : GroupHierarchyModelBase
{
    /// <summary>
    /// Gets or sets the children of this resource group.
    /// </summary>
    public List<GroupHierarchyModel> Children { get; set; }

    /// <summary>
    /// Gets or sets a flag indicating whether the node has updates.
    /// </summary>
    public int HasGroupUpdate { get; set; }
}

/// <summary>
/// Hierarchy node used when adding resources to groups.
/// </summary>
public class AddResourceGroupsNode : GroupHierarchyModel
{
    /// <summary>
    /// Validates whether the provided ResourceType is one of the allowed types.
    /// </summary>
    /// <param name="_type">The ResourceType to validate.</param>
    /// <returns>True if the ResourceType is valid; otherwise, false.</returns>
    public static bool Validate(ResourceType _type)
    {
        // Only the listed resource kinds may be added to a group.
        switch (_type)
        {
            case ResourceType.Encoder:
            case ResourceType.InputPanel:
            case ResourceType.RelayPanel:
            case ResourceType.InputRelay:
            case ResourceType.Input:
            case ResourceType.Relay:
            case ResourceType.Sensor:
            case ResourceType.Door:
            case ResourceType.InputRelayPanel:
            case ResourceType.Camera:
                return true;
            // Any other ResourceType, including values added to the enum later, is rejected.
            default:
                return false;
        }
    }
}

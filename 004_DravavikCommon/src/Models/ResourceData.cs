/*
 * Wraps several payloads in the same shape, a Name plus a typed Data, with one class per payload
 * type: resource, Nvr config, device, partner, video stream, audio stream or resource group. The
 * V2 group form carries a list of group models instead, each tagged with the operation to apply to
 * it.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Partners;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class ResourceData
    {
        public string Name { get; set; }
        public ResourceModel Data { get; set; }
    }

    public class ConfigUpdatePayload
    {
        public string Name { get; set; }
        public Nvr Data { get; set; }
    }

    public class DeviceData
    {
        public string Name { get; set; }
        public Device Data { get; set; }
    }

    public class ExternalPartnerData
    {
        public string Name { get; set; }
        public ExternalPartner Data { get; set; }
    }

    public class StreamData
    {
        public string Name { get; set; }
        public VideoStream Data { get; set; }
    }
    public class AudioStreamData
    {
        public string Name { get; set; }
        public AudioStream Data { get; set; }
    }


    public class ResourceGroupData
    {
        public string Name { get; set; }
        public ResourceGroupModel Data { get; set; }
    }
    public class ResourceGroupDataV2
    {
        public string Name { get; set; }
        public List<ResourceGroupUpdateModel> Data { get; set; }
    }
    /// <summary>
    /// Adds an operation to a full group model, so that one list can hold different kinds of group
    /// change.
    /// </summary>
    public class ResourceGroupUpdateModel : ResourceGroupModel
    {
        public GroupOperationType OperationType { get; set; }
    }
    /// <summary>
    /// Points to a resource by id, together with its order among the linked resources.
    /// </summary>
    public class LinkedResource
    {
        public int Order { get; set; }
        public string ResourceId { get; set; }
    }
}

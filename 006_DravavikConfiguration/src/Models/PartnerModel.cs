/*
 * Partner configuration payloads. PartnerModel holds a name and ids, and LPRPartnerModel,
 * FRPartnerModel, VaxPartnerModel and ThermalPartnerModel extend it with their connection data.
 * The first three carry PartnerResources lists, each resource naming an id, an operation and extra
 * data, while ThermalPartnerModel lists RelatedResources as plain strings. CreatePartnerResponse
 * extends ErrorModel with a string Id.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dravavik.Common.Models;
namespace Dravavik.Configuration.Models
{
    public class PartnerModel
    {
        public string Name { get; set; }
        public string PartnerId { get; set; }
        public string PartnerTypeId { get; set; }
    }

    public class PartnerResource
    {
        /// <summary>
        /// ExtraData is a single string rather than key-value items.
        /// </summary>
        public string ExtraData { get; set; }
        public string ResourceName { get; set; }
        public Guid ResourceID { get; set; }
        /// <summary>
        /// The attribute is System.Text.Json's (the file imports its namespace), which no caller
        /// serialises with; Newtonsoft ignores it, so the server gets the operation's number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ResourceOperationType ResourceOperationType { get; set; }
    }

    public class LPRPartnerModel : PartnerModel
    {
        /// <summary>
        /// ExternalEventListenerPort is a plain int, and nothing here limits it to the port range 0
        /// to 65535.
        /// </summary>
        public int ExternalEventListenerPort { get; set; }
        public List<PartnerResource> PartnerResources { get; set; }
    }

    public class FRPartnerModel : PartnerModel
    {
        /// <summary>
        /// HttpExtension pairs a URL extension with a target endpoint, both held as strings.
        /// </summary>
        public HttpExtension HttpExtension { get; set; }
        public List<PartnerResource> PartnerResources { get; set; }
    }

    public class HttpExtension
    {
        public string HttpUrlExtension { get; set; }
        public string TargetEndPoint { get; set; }
    }

    public class VaxPartnerModel : PartnerModel
    {
        public Credentials Credentials { get; set; }

        public EndPoint EndPoint { get; set; }

        public List<PartnerResource> PartnerResources { get; set; }
    }

    public class ThermalPartnerModel : PartnerModel
    {
        public EndPoint EndPoint { get; set; }
        public Credentials Credentials { get; set; }

        public Guid ProviderId { get; set; }
        public int ExternalEventListenerPort { get; set; }
        public List<string> RelatedResources { get; set; }
    }

    public class CreatePartnerResponse : Dravavik.Common.Models.App.ErrorModel
    {
        public string Id { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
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
        public string ExtraData { get; set; }
        public string ResourceName { get; set; }
        public Guid ResourceID { get; set; }
        /// <summary>
        /// The converter is named in full because the file imports the System.Text.Json attribute
        /// namespace; it only affects Newtonsoft serialisation.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ResourceOperationType ResourceOperationType { get; set; }
    }

    public class LPRPartnerModel : PartnerModel
    {
        /// <summary>
        /// The port on which events from this partner are received.
        /// </summary>
        public int ExternalEventListenerPort { get; set; }
        public List<PartnerResource> PartnerResources { get; set; }
    }

    public class FRPartnerModel : PartnerModel
    {
        public HttpExtension HttpExtension { get; set; }
        public List<PartnerResource> PartnerResources { get; set; }
    }

    public class HttpExtension
    {
        public string HttpUrlExtension { get; set; }
        public string TargetEndPoint { get; set; }
    }
}

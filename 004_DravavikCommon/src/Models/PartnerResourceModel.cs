/*
 * A resource model typed as PartnerResource when it is constructed, together with the partner type
 * it carries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Common.Models.Partners;

namespace Dravavik.Common.Models
{
    public class PartnerResourceModel : ResourceModel
    {
        public PartnerResourceModel()
        {
            ResourceType = ResourceType.PartnerResource;
        }
        public PartnerType PartnerType { get; set; }
    }
}

/*
 * Pairs a name with its ExternalPartner data.
 */
using Dravavik.Common.Models.Partners;

namespace Dravavik.Common.Models
{
    public class VideoAIPartnerDetails
    {
        public string Name { get; set; }

        public ExternalPartner Data { get; set; }
    }
}

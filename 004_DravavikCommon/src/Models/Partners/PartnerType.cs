/*
 * A partner type record with a string Id, name and description, matched by Partner.PartnerTypeId.
 */
namespace Dravavik.Common.Models.Partners
{
    public class PartnerType
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public PartnerType()
        {
        }
    }

}

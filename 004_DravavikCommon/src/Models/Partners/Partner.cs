/*
 * A partner record with a string ID and description, linked to a partner type through
 * PartnerTypeId.
 */
namespace Dravavik.Common.Models.Partners
{
    public class Partner
    {
        public string Description { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string PartnerTypeId { get; set; }

        public Partner()
        {
        }
    }
}

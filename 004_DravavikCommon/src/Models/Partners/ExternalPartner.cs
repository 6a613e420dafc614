namespace Dravavik.Common.Models.Partners
{
    /// <summary>
    /// A partner system (video analytics, access control, LPR, ...) connected to the server: the
    /// partner, its kind, its device and the listener its events arrive on.
    /// </summary>
    public class ExternalPartner
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Partner Partner { get; set; }
        public PartnerType PartnerType { get; set; }
        public PartnerDevice PartnerDevice { get; set; }
        public ExternalEventListener ExternalEventListener { get; set; }
        public int EventPort { get; set; }
    }
}

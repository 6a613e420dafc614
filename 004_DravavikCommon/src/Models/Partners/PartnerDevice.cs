/*
 * A partner device record that holds credentials, an endpoint, NVR and partner links, listener
 * details and server type fields.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models.Partners
{
  public  class PartnerDevice
    {
        public Credentials Credentials { get; set; }
        public EndPoint EndPoint { get; set; }
        public string ExternalEventListenerId { get; set; }
        /// <summary>
        /// This and the other object-typed properties below accept any value and give no
        /// compile-time type, so consumers must check what they hold before use.
        /// </summary>
        public object ExternalEventListenerPort { get; set; }
        public Guid Id { get; set; }
        public object MacAddress { get; set; }
        public object Model { get; set; }
        public string Name { get; set; }
        public string NvrId { get; set; }
        public object ParentId { get; set; }
        public string PartnerId { get; set; }
        public string PartnerTypeId { get; set; }
        /// <summary>
        /// A list of untyped entries; it stays null until set, since the constructor does nothing.
        /// </summary>
        public List<object> Properties { get; set; }
        public object ProviderId { get; set; }
        public string RedundantType { get; set; }
        public object RelatedResources { get; set; }
        public string ServerSubType { get; set; }
        public string ServerType { get; set; }
        public bool SyncSetting { get; set; }
        public object SystemUniqueId { get; set; }
        public string Vendor { get; set; }
        public object Version { get; set; }

        public PartnerDevice()
        {
        }
    }
}

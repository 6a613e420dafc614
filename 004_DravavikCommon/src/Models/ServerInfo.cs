/*
 * Base record for a server: its id, name, type string, endpoint, partner links, overlay setting,
 * sync flag and an optional external event listener id. AppServer and RasAgentInfo extend it.
 */
using System;
using Dravavik.Common.Models.Partners;

namespace Dravavik.Common.Models
{
    public class ServerInfo
    {
        public EndPoint EndPoint { get; set; }
        public Guid? ExternalEventListenerId { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OverlaySetting OverlaySetting { get; set; }
        public Guid PartnerId { get; set; }
        public Guid PartnerTypeId { get; set; }
        public string ServerType { get; set; }
        public bool SyncSetting { get; set; }
        public string SystemUniqueId { get; set; }
    }
}

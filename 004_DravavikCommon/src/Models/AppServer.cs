/*
 * Extends ServerInfo into two records: an AppServer holding the ids of its children, and an agent
 * linked to an AppServer by id.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class AppServer : ServerInfo
    {
        public List<Guid> ChildrenIds { get; set; }
    }

    public class RasAgentInfo : ServerInfo
    {
        public Guid AppServerId { get; set; }
        public string Version { get; set; }

    }
}

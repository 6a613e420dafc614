/*
 * Plain data models for an application server: identity, partner and type fields, a network
 * endpoint, and an overlay setting that nests separate date and device-name settings. The classes
 * hold only auto-properties with no logic or validation, so values stay null, false or Guid.Empty
 * until a caller sets them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Dravavik.Dashboard.Models
{
    public class AppServer
    {
        public List<string> ChildrenIds { get; set; }
        /// <summary>
        /// This resolves to the EndPoint class below, not System.Net.EndPoint, because types in the
        /// enclosing namespace take precedence over those brought in by using directives.
        /// </summary>
        public EndPoint EndPoint { get; set; }
        public string ExternalEventListenerId { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public OverlaySetting OverlaySetting { get; set; }
        public string PartnerId { get; set; }
        public string PartnerTypeId { get; set; }
        public string ServerType { get; set; }
        public string SyncSetting { get; set; }
        public string SystemUniqueId { get; set; }

    }

    public class OverlaySetting
    {
        public string DeviceId { get; set; }
        public bool OSDEnable { get; set; }
        public bool OSDSupport { get; set; }
        public DateSetting DateSetting { get; set; }
        public DeviceNameSetting DeviceNameSetting { get; set; }

    }

    public class DateSetting
    {
        public bool Enable { get; set; }
        public string PlainTextValue { get; set; }
        public string Token { get; set; }
        public string ConfigurationToken { get; set; }
        public string OSDType { get; set; }

    }

    public class DeviceNameSetting
    {
        public bool Enable { get; set; }
        public string PlainTextValue { get; set; }
        public string Token { get; set; }
        public string ConfigurationToken { get; set; }
        public string OSDType { get; set; }
    }

    /// <summary>
    /// Port, Secured and Version are kept as strings, so nothing here parses or range-checks them.
    /// </summary>
    public class EndPoint
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public string Secured { get; set; }
        public string Version { get; set; }
    }
}

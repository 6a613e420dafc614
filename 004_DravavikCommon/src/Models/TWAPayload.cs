/*
 * Carries a resource id, a client id and whether TWA is enabled for them.
 */
using System;

namespace Dravavik.Common.Models
{
    public class TWAPayload
    {
        public Guid ResourceId { get; set; }
        public string ClientId { get; set; }
        public bool IsTWAEnabled { get; set; }
    }
}

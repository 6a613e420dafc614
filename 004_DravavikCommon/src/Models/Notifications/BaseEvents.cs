/*
 * Envelope for a batch of SystemEvent items, with its subscription and subscriber details.
 */
using System;

namespace Dravavik.Common.Models.Notifications
{
   public class BaseEvents
    {
        public string Type { get; set; }
        public string SubscriptionInfo { get; set; }
        public string SubscriberId { get; set; }
        public SystemEvent[] Events { get; set; }
    }
}

/*
 * Holds serialized content with its key, server and user, plus the time and author of its last
 * update.
 */
using System;

namespace Dravavik.Common.Models
{
    public class AppState
    {
        public string Key { get; set; }
        public string Server { get; set; }
        public string UserId { get; set; }
        public string SerializedContent { get; set; }
        public DateTime LastUpdatedAt { get; set; }
        public string LastUpdatedBy { get; set; }
    }
}

/*
 * Carries the action, ids, source type and time of a bookmark event, with the time kept as
 * unparsed text.
 */
using System;

namespace Dravavik.Common.Models
{
    public class CreateBookmarkEventParam
    {
        public string action { get; set; }
        public Guid id { get; set; }
        public Guid sourceId { get; set; }
        public string sourceType { get; set; }
        public string time { get; set; }
    }
}

/*
 * Groups a list of Request items under one BulkId Guid.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models
{
    public class BulkUser
    {
        public Guid BulkId { get; set; }
        public List<Request> Requests { get; set; }

    }
}

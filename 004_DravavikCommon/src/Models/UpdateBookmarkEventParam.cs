/*
 * Carries a bookmark id with a title and a description.
 */
using System;

namespace Dravavik.Common.Models
{
    public class UpdateBookmarkEventParam
    {
        public string Description { get; set; }
        public Guid Id { get; set; }
        public string Title { get; set; }

    }
}

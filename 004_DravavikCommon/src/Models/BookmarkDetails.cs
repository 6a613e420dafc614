/*
 * Defines the input for creating a bookmark and the fuller bookmark record. The create input takes
 * its time as a DateTime, but the record keeps its time, created date and last update as strings.
 * BookmarkDetails can copy itself, so a caller can edit the copy and keep the original as it was.
 */
using Dravavik.Common.Models.Enums;
using System;

namespace Dravavik.Common.Models
{
    public class CreateBookmarkParam
    {
        public string Description { get; set; }
        public string OwnerId { get; set; }
        public Guid SourceId { get; set; }
        public DateTime Time { get; set; }
        public string Title { get; set; }
    }

    public class BookmarkDetails
    {
        public string Action { get; set; }
        public string CreatedDate { get; set; }
        public string Description { get; set; }
        public string ErrorCode { get; set; }
        public string ExtraData { get; set; }
        public Guid Id { get; set; }
        public string LastUpdatedTime { get; set; }
        public string OwnerId { get; set; }
        public string OwnerName { get; set; }
        public Guid SourceId { get; set; }
        public string SourceName { get; set; }
        public ResourceType SourceType { get; set; }
        public string Thumbnail { get; set; }
        public string Time { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so setting a property on the copy leaves the
        /// original's property unchanged.
        /// </summary>
        public BookmarkDetails Clone()
        {
            return (BookmarkDetails)MemberwiseClone();
        }
    }
}

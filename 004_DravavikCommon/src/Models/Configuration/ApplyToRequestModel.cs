using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models.Configuration
{
    /// <summary>
    /// Represents a request to copy archive, image, mask, position and roi settings to multiple targets
    /// </summary>
    public class ApplyToRequestModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the image settings should be copied to the target
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? CopyImage { get; set; }

        /// <summary>
        /// Gets or sets the identifier of bulk copy request
        /// </summary>
        public Guid BulkId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the archive, mask, position and roi settings should be copied to the target
        /// </summary>
        public bool CopyStreamAndRecording { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the device to copy the settings from
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// Gets or sets a list of targets which will receive the copied settings
        /// </summary>
        public List<Target> Targets { get; set; }
    }

    /// <summary>
    /// Represents a target for bulk operation
    /// </summary>
    public class Target
    {
        /// <summary>
        /// Gets or sets the identifier of bulk request
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of bulk target
        /// </summary>
        public string TargetId { get; set; }
    }

    /// <summary>
    /// Represents the snapshot of a bulk operation
    /// </summary>
    public class BulkSnapshot
    {
        /// <summary>
        /// Gets or sets the identifier of the bulk operation
        /// </summary>
        public string BulkId { get; set; }

        /// <summary>
        /// Gets or sets a list of requests which are processed or to be processed for bulk operation
        /// </summary>
        public List<RequestsSnapshot> Requests { get; set; }
    }

    /// <summary>
    /// Represents bulk operation request
    /// </summary>
    public class RequestsSnapshot
    {
        /// <summary>
        /// Gets or sets the identifier of request
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of source device
        /// </summary>
        public Guid SourceId { get; set; }
    }
}

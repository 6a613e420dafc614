using System;
using System.Linq;

namespace Dravavik.Common.Models.Export
{
    /// <summary>
    /// Represents the export operation, including details about the export process and its outcome.
    /// </summary>
    public class Export
    {
        /// <summary>
        /// Gets or Sets the Export File.
        /// </summary>
        public ExportFile? ExportedFile { get; set; }
        /// <summary>
        /// Gets or Sets the Peer Exports VMS content that includes bookmark, recording and clip information.
        /// </summary>
        public ExportContent[]? Items { get; set; }
        /// <summary>
        /// Gets or Sets the name of the Exported File.
        /// </summary>
        public string? Name { get; set; }
    }

    /// <summary>
    /// Represents a single content item in an export operation, encapsulating the details about a device, recording, or bookmark being processed for export.
    /// Each <code>ExportContent</code> item identify a distinct downloadable entity- a recording resource, bookmark, or clips.
    /// </summary>
    public class ExportContent
    {
        /// <summary>
        /// Gets or Sets the end date and time for recorded video or clip to be exported.
        /// </summary>
        /// <example>
        /// 2025-07-16T14:50:53Z
        /// </example>
        public string? End { get; set; }
        /// <summary>
        /// Gets or Sets a boolean value indicating whether the audio and video streams are merged in the export. 
        /// </summary>
        /// <example>
        /// true, false
        /// "MergedAudioVideo": false
        /// </example>
        public bool MergedAudioVideo { get; set; }
        /// <summary>
        /// Gets or Sets an array of resource IDs that should be merged as one single exported file.
        /// </summary>
        /// <example>
        /// "MergedResourceId": []
        /// </example>
        public string[]? MergedResourceId { get; set; }
        /// <summary>
        /// Gets or Sets a boolean value indicating whether to remove privacy masked areas from the export, only process the visible videos.
        /// </summary>
        /// <example>
        /// true, false
        /// "RemoveMask": false
        /// </example>
        public bool RemoveMask { get; set; }
        /// <summary>
        /// Gets or Sets the unique identifier of the source resource to be exported. This can be a recording, clip, or bookmark.
        /// </summary>
        /// <example>
        /// "ResourceId"="4f188f34-d18b-ee11-9085-00155d009b05" -- recording or bookmark
        /// "ResourceId"="1ea72919-0c44-47a9-8f07-510049bfbeb1" -- clip resource or video resource
        /// </example>
        public Guid ResourceId { get; set; }
        /// <summary>
        /// Gets or Sets the start date and time for recorded video or clip to be exported.
        /// </summary>
        /// <example>
        /// "Start": "2025-07-16T14:49:53Z"
        /// </example>
        public string? Start { get; set; }
    }

    /// <summary>
    /// Represents the exported VMS content through media container file.
    /// </summary>
    public class ExportFile
    {
        /// <summary>
        /// Gets or sets a value determining whether to embed a media player inside the container along with the video content.
        /// </summary>
        /// <example>
        /// true, false
        /// </example>
        public bool IncludePlayer { get; set; }
        /// <summary>
        /// Gets or sets the password used to protect the Exported file with encryption.
        /// </summary>
        /// <example>
        /// "&lt;password&gt;"
        /// </example>
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets a value determining whether the exported file should be protected against the playback while being copied, so that it can only be played back only from server.
        /// </summary>
        /// <example>
        /// true, false
        /// </example>
        public bool ProtectMp4Playback { get; set; }
    }

    /// <summary>
    /// Represents the outcome of an export request. 
    /// Always returns the unique identifier of the export and any error information encountered during the export operation.
    /// </summary>
    public class ExportResult : Models.App.ErrorModel
    {
        /// <summary>
        /// Gets or Sets the unique identifier assigned to an export operation.
        /// This Id is the core tracking identifier for the entire export process and is used throughout the API and UI to interact with,monitor and manage an specific export operation.
        /// </summary>
        /// <example>
        /// "01f89552-b025-428d-8e26-b259f6b7e4e3"
        /// </example>
        public Guid Id { get; set; }
    }    
}

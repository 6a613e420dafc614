using System;
using System.Linq;
using Dravavik.Common.Helpers;

namespace Dravavik.Common.Models.Export
{
    /// <summary>
    /// Represents the result of an export operation, including details about the export process and its outcome.
    /// </summary>
    public class DownloadResult
    {
        /// <summary>
        /// Gets or sets the name associated with the certificate used for verifying exported file.
        /// </summary>
        /// <example>
        /// "Cert-2025-08-02"
        /// </example>
        public string? CertificateName { get; set; }
        /// <summary>
        /// Gets or Sets the elapsed time in seconds for exporting the export content.
        /// </summary>
        /// <example>
        /// "00:00:29.37"
        /// </example>
        public string? ElapsedTime { get; set; }
        /// <summary>
        /// Gets or Sets the Error code when the exporting process fails. This property provides the specific reason for the failure, 
        /// </summary>
        /// <example>
        /// Print only - Invalid filter (in-between input), Print only - Invalid filter (overlap input), Print only - Invalid filter (exceed max interval input),
        /// Print only - Invalid filter (input frame is not found), Print only - Invalid filter (user doesn't have permission for all sources), Print only - Invalid filter (source is video only or audio only),
        /// Print only - Invalid filter (input format include index), Can't Download Video(service unavailable), Can't download video(empty bookmark content)
        /// frame, No valid resource can be exported, All items have been completed, File already exists, Item already completed,
        /// Item already removed, Item already expired, Item already paused, Multiple frame required but only one frame is offered, 
        /// Base64 decoding failed for thumbnail image, Media Compose operation failed for print only, Throttle Limit, 
        /// Spooler delete failed, Spooler position, Client was disconnected, Media Parser operation failed for print only, Invalid bitrate in client, 
        /// All items were unsuccessful, Failed to read download tag progress xml file, Open download tag progress xml file failed, 
        /// Media parse operation error(no device available to find filter), Media parse operation error(frame exceed maximum limit), 
        /// Media parse operation error(invalid index in content), Media parse operation error(no matching video found), 
        /// Fail to stream data from the stream service, Print only - Document archived in requested format is not available, 
        /// Can't Download Video(device unavialble), Can't Download Image(service unavailable), 
        /// Can't download image(device unavailable), Password required but not provided for the print only, Invalid password for the print only, 
        /// Can't print content becuase it is taken away by other user, Can't print because of insufficient access rights,
        /// Print operation failed due to unknown error, Print only - Invalid filter (input frame is more than four), 
        /// Print only - Invalid filter (wrong pace/index factor), Print only - Invalid filter (start time only), 
        /// Print only - Invalid filter (end time only), Printer error(open port file failed), 
        /// Printer error(open report file failed), Printer error(printer offline), Printer error(retrive page status), 
        /// Printer error(printer printer busy), Printer error(printer printing operation failed), Printer error(reset printer failed), 
        /// Printer error(set up printing parameter failed), Printer error(unknow printer error), Printer error(general error ".
        /// </example>
        public string? ErrorCode { get; set; }
        /// <summary>
        /// Gets or Sets the identifier of a download task.
        /// </summary>
        /// <example>
        /// "01f89552-b025-428d-8e26-b259f6b7e4e3"
        /// </example>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or Sets the date and time of an exported file.
        /// </summary>
        /// <example>
        /// 2025-07-16T20:30:53Z
        /// </example>
        [Newtonsoft.Json.JsonConverter(typeof(DateTimeZoneConverter))]
        public DateTime ExportTime { get; set; }
        /// <summary>
        /// Gets or Sets the name of an exported file.
        /// </summary>
        /// <example>
        /// "Ex22_NVR_250716_150054_1PM_350AD_223.mp4"
        /// </example>
        public string? Name { get; set; }
        /// <summary>
        /// Gets or Sets the percentage of export process completed (0 - 100).
        /// </summary>
        /// <example>
        /// Progress = 100
        /// </example>
        public int Progress { get; set; }
        /// <summary>
        /// Gets or Sets an array of download items, a download item is represent by a server.
        /// Each entry in <code>ExportProgressResult</code> indicates a separate files downloaded attempted from a server.
        /// </summary>
        /// <example>
        /// "Items": [
        ///      {
        ///        "ItemEntry": {
        ///          "Item": {
        ///            "End": "2025-07-16T14:50:53Z",
        ///            "Start": "2025-07-16T14:49:53Z",
        ///            "ResourceId": "760c6f32-79f3-4895-aafe-1be09f4c7b92"
        ///          }
        ///        },
        ///        "ErrorInfo": "None",
        ///        "ExitCode": "Success",
        ///        "Progress": 100
        ///      }
        /// </example>
        public DownloadProgressResult[]? Items { get; set; }
    }

    /// <summary>
    /// Represents the progress and outcome of an export operation, including the export item, exit code, and any error information.
    /// </summary>
    public class DownloadProgressResult
    {
        /// <summary>
        /// Gets or sets the error linked to a single download operations for a media file, 
        /// where a single download operation, represent a single resource. 
        /// </summary>
        /// <example>
        /// "ErrorInfo": "None"
        /// </example>
        public string? ErrorInfo { get; set; }
        /// <summary>
        /// Gets or sets the exit code returned by the export process. It can be represent the status of the export operation- 
        /// suchas “Success”, “NotFound”, “InternalServerError”, or “Conflict”.
        /// </summary>
        /// <example>
        /// "ExitCode": "Success"
        /// </example>
        public string? ExitCode { get; set; }
        /// <summary>
        /// Gets or sets the progress percentage of the download operation for a particular download item in the ExportResult or DownloadResult, range from 0 to 100, representing the progress of an individual download task or item. 
        /// </summary>
        /// <example>
        /// Progress = 100
        /// </example>
        public int Progress { get; set; }
        /// <summary>
        /// Gets or Sets the information about the exported file.
        /// </summary>
        /// <example>
        /// "Item": {
        ///            "End": "2025-07-16T14:50:53Z",
        ///            "MergedAudioVideo": false,
        ///             "MergedResourceId": [],
        ///             "RemoveMask": false,
        ///             "ResourceId": "760c6f32-79f3-4895-aafe-1be09f4c7b92",
        ///             "Start": "2025-07-16T14:49:53Z"
        ///          }
        /// </example>
        public ExportItemEntry ItemEntry { get; set; }
    }

    /// <summary>
    /// Represents a single item in an export operation, encapsulating the details about a video or bookmark being processed for export.
    /// Each <code>ExportItemeEntry</code> item identify a distinct downloadable entity- a video resource, a <code>ExertItemEntry</code> can be attached to only one resource.
    /// </summary>
    public class ExportItemEntry
    {
        /// <summary>
        /// Gets or Sets the export content for a export operation. 
        /// The content defines what video, bookmarks, and clips to be exported including stream ID, time range and media options. 
        /// </summary>
        public ExportContent Item { get; set; }
    }
}

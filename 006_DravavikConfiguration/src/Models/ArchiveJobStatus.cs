/*
 * Archive job states with Description display texts; New and NewSubmittedToArchiveService both
 * display as New, and Aborted displays as Cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Dravavik.Configuration.Models
{
    public enum ArchiveJobStatus
    {
        [Description("New")]
        New,
        [Description("New")]
        NewSubmittedToArchiveService,
        [Description("In Queue")]
        InQueue,
        [Description("In Progress")]
        InProgress,
        [Description("Failed")]
        Failed,
        [Description("Cancelled")]
        Aborted,
        [Description("Completed")]
        Completed
    }
}

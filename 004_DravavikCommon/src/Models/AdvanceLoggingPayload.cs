/*
 * Carries the settings for advanced log collection: whether the mode is on, when it started, how
 * many hours it stays enabled, and the log level.
 */
using System;
using System.Security.Cryptography;

namespace Dravavik.Common.Models
{
    public class AdvanceLoggingPayload
    {
        public Guid Id { get; set; }
        public bool AdvancedLogCollectionMode { get; set; }
        public DateTime AdvancedLogModeStartTime { get; set; }
        public int AdvancedLogModeEnableHours { get; set; }
        public String LogLevel { get; set; }

        public AdvanceLoggingPayload()
        {


        }

    }
}

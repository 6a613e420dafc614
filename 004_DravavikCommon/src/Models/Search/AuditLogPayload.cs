/*
 * Wraps one batch of audit log entries with an IsFinalResult flag.
 */
namespace Dravavik.Common.Models.Search
{
    public class AuditLogPayload
    {
        public bool IsFinalResult { get; set; }
        public AuditLogContent[] Result { get; set; }
    }

}

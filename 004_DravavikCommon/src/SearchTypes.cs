/*
 * Search type names, each equal to its own field name through nameof, such as "AuditLog".
 */
namespace Dravavik.Common
{
    public class SearchTypes
    {
        public static string Thumbnail = nameof(Thumbnail);
        public static string Museum = nameof(Museum);
        public static string EventAlarm = nameof(EventAlarm);
        public static string AuditLog = nameof(AuditLog);
    }
}

/*
 * Fixed GUID-format string identifiers for alarm options, declared const so their values are
 * compiled into the code that uses them.
 */
namespace Dravavik.Common.Models.Alarms
{
    public class AlarmConstants
    {
        public const string AckMandatoryId = "ac5b419f-5822-458f-a200-37d5d19cfbc9";
        public const string CanShowNextActionId = "0bea9fa3-0204-4691-9952-31ffa9058bf1";
        public const string CommentMandatoryId = "3a8646a0-fd78-4501-99c5-bac2b745fbef";
        public const string AttachmentAllowedId = "f4c58ae7-c8c0-415e-87ed-5355a9c6b095";
    }
}

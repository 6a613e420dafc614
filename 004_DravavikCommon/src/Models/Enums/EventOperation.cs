/*
 * Operations an event reports, numbered by position, so Added and Update take 11 and 12 after Stop
 * at 10.
 */
namespace Dravavik.Common.Models.Enums
{
    public enum EventOperation
    {
        Changed,
        Deleted,
        New,
        Initialized,
        Edit,
        Normal,
        Create,
        Exist,
        Ignore,
        Start,
        Stop,
        // The Configuration module (006) uses these.
        Added,
        Update
    }
}

namespace Dravavik.Common.Models.Enums
{
    public enum EventOperation
    {
        /// <summary>
        /// Numbered implicitly: Changed 0, Deleted 1, New 2, Initialized 3.
        /// </summary>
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
        // Appended for the Configuration module (006), which names these.
        Added,
        Update
    }
}

namespace Dravavik.Search
{
    /// <summary>
    /// What the user did, as the audit log records it by name.
    /// </summary>
    public enum LoggerActionStatus
    {
        Click
    }
}

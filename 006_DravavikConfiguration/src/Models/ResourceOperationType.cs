namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// This enum specifies the different types of Resource Operations.
    /// </summary>
    public enum ResourceOperationType
    {
        /// <summary>
        /// Starts at 1, so the default value 0 is no operation.
        /// </summary>
        Add = 1,
        Update = 2,
        Delete = 3,
    }
}

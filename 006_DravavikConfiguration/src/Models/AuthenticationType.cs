namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// This enum specifies the different types of Authentication.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Default value 0 is SQL Server login, not Windows login.
        /// </summary>
        SqlServerAuthentication,
        WindowsAuthentication,
    }
}

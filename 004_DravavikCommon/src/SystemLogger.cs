namespace Dravavik.Common
{
    /// <summary>
    /// Inherits every LoggerCategory name and adds the network one.
    /// </summary>
    public class SystemLogger : LoggerCategory
    {
        public static string NetworkLogger = nameof(NetworkLogger);
    }
}

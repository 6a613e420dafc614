namespace Dravavik.Common.Models.Partners
{
    /// <summary>
    /// A listener the server runs for events sent by outside systems.
    /// </summary>
    public class ExternalEventListener
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// "HTTP", "TCP" or "UDP".
        /// </summary>
        public string TransportType { get; set; }
        public int Port { get; set; }
        public string HttpUrlExtension { get; set; }
        public string MessageType { get; set; }
        public string MessageFormat { get; set; }
    }
}

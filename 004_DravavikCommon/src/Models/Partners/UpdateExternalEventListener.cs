namespace Dravavik.Common.Models.Partners
{
    /// <summary>
    /// Request body for changing an existing listener, picked out by Id.
    /// </summary>
    public class UpdateExternalEventListener
    {
        public string MessageFormat { get; set; }
        public string MessageType { get; set; }
        public string Description { get; set; }
        public string TransportType { get; set; }
        public string HttpUrlExtension { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public int Port { get; set; }
        public bool Enabled { get; set; }

        public UpdateExternalEventListener()
        {
        }
    }
}

/*
 * Request body for adding an external event listener: its name, description, message format and
 * type, transport, HTTP URL extension, port and enabled flag.
 */
namespace Dravavik.Common.Models.Partners
{
  public  class AddExternalEventListener
    {
        public string MessageFormat { get; set; }
        public string MessageType { get; set; }
        public string Description { get; set; }
        public string TransportType { get; set; }
        public string HttpUrlExtension { get; set; }
        public string Name { get; set; }
        public int Port { get; set; }
        public bool Enabled { get; set; }

        public AddExternalEventListener()
        {
        }
    }
}

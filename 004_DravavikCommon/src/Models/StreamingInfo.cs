/*
 * Lists a stream's HTTP, HTTPS, RTSP and UDP addresses and the server they belong to.
 */
namespace Dravavik.Common.Models
{
    public class StreamingInfo
    {
        public string HttpsUri { get; set; }
        public string HttpUri { get; set; }
        public string RtspUri { get; set; }
        public string ServerId { get; set; }
        public string UdpUri { get; set; }
    }
}

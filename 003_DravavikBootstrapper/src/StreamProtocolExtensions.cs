using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Bootstrapper
{
    public static class StreamProtocolExtensions
    {
        /// <summary>
        /// The client's streaming protocol for the server's default RTSP transport: interleaved
        /// RTSP runs over TCP, unicast and multicast over UDP, and RTSP over HTTP over HTTP.
        /// </summary>
        public static StreamingProtocol MapToStreamingProtocol(this StreamProtocol protocol) => protocol switch
        {
            StreamProtocol.RtspInterleaved => StreamingProtocol.TCP,
            StreamProtocol.RtspUnicast or StreamProtocol.RtspMulticast => StreamingProtocol.UDP,
            StreamProtocol.RtspOverHttp => StreamingProtocol.HTTP,
            _ => StreamingProtocol.None
        };
    }
}

using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Common.Helpers
{
    /// <summary>
    /// Between the server's RTSP transport (StreamProtocol) and the client's streaming protocol
    /// (StreamingProtocol): interleaved RTSP runs over TCP, unicast and multicast over UDP, and RTSP
    /// over HTTP over HTTP.
    /// </summary>
    public static class StreamProtocolExtensions
    {
        public static StreamingProtocol MapToStreamingProtocol(this StreamProtocol protocol) => protocol switch
        {
            StreamProtocol.RtspInterleaved => StreamingProtocol.TCP,
            StreamProtocol.RtspUnicast or StreamProtocol.RtspMulticast => StreamingProtocol.UDP,
            StreamProtocol.RtspOverHttp => StreamingProtocol.HTTP,
            _ => StreamingProtocol.None
        };

        /// <summary>
        /// UDP is sent as unicast; any protocol without an RTSP form falls back to interleaved
        /// (TCP).
        /// </summary>
        public static StreamProtocol MapToApiStreamingProtocol(this StreamingProtocol protocol) => protocol switch
        {
            StreamingProtocol.UDP => StreamProtocol.RtspUnicast,
            StreamingProtocol.HTTP => StreamProtocol.RtspOverHttp,
            _ => StreamProtocol.RtspInterleaved
        };
    }
}

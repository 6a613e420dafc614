/*
 * Adds video encoding, encoding profile, resolution, FPS, quality, bit rate limit, constant bit
 * rate flag and GopSize to the stream fields inherited from BaseStream.
 */
namespace Dravavik.Common.Models
{
    using Dravavik.Common.Models.Enums;

    public class VideoStream : BaseStream
    {
        public int BitRateLimit { get; set; }
        public bool ConstantBitRate { get; set; }
        public VideoEncodings Encoding { get; set; }
        public EncodingProfile EncodingProfile { get; set; }
        public float FPS { get; set; }
        public int GopSize { get; set; }
        public float Quality { get; set; }
        public int ResolutionX { get; set; }
        public int ResolutionY { get; set; }

    }
}

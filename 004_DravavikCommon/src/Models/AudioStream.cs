/*
 * Adds audio encoding, bit rate and sample rate to the stream fields inherited from BaseStream.
 */
namespace Dravavik.Common.Models
{
    using Dravavik.Common.Models.Enums;

    public class AudioStream : BaseStream
    {
        public int BitRate { get; set; }
        public AudioEncodings Encoding { get; set; }
        public int SampleRate { get; set; }
    }
}

namespace Dravavik.Configuration.ViewModels.Resources.Common
{
    /// <summary>
    /// A stream of a channel as a recording plan offers it: its id, the name with its encoding,
    /// resolution and frame rate, and the short name (Stream1, Stream2 ...).
    /// </summary>
    public class StreamInfo
    {
        public string Id { get; set; }

        public string StreamName { get; set; }

        public string StreamDisplayName { get; set; }
    }
}

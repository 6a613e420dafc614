using Dravavik.Common.Contracts;

namespace Dravavik.Configuration.Helper
{
    /// <summary>
    /// The strategy visitor of an audio channel's settings tabs: the same watch as the video tabs'
    /// (NVR while the application server answers, else Disconnected), registered under its own name.
    /// </summary>
    public class NvrAudioStrategyVisitor(IServerStatusNotifier serverStatusNotifier) : NvrVideoStrategyVisitor(serverStatusNotifier);
}

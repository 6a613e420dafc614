// Stand-in for the native video renderer behind IPlayerService (a renderer is not rebuilt here), written from
// what 004's PlayerService calls: Initialize / Shutdown, Send(action, sessionId, payload) for the commands of a
// session (play, pause, stop ...), Request(action, sessionId, payload, token) for the questions it awaits, and
// the Notification event. It decodes and draws no video and raises no notification of its own: Send drops the
// commands, and Request answers at once with what a renderer without video would give.
namespace Dravavik.Player.Renderer
{
    public sealed class NativeRenderer
    {
        public event Action<string, string, string> Notification;

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            IsInitialized = true;
        }

        public void Shutdown()
        {
            IsInitialized = false;
        }

        public void Send(string action, string sessionId, string payloadJson)
        {
        }

        public Task<string> Request(string action, string sessionId, string payloadJson, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return Task.FromCanceled<string>(token);
            switch (action)
            {
                case "PreStop":
                    return Task.FromResult("ack");
                case "DewarpInfoRequest":
                case "Get360Providers":
                case "Get360LensTypes":
                    // no dewarping or 360° lens support without a renderer
                    return Task.FromResult("[]");
                case "ConvertThumbnail":
                    // nothing to convert with: the content goes back as it came
                    return Task.FromResult(payloadJson);
                default:
                    return Task.FromException<string>(new NotSupportedException($"The renderer stand-in has no answer to {action}."));
            }
        }
    }
}

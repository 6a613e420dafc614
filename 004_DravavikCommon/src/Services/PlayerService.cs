/*
 * Wraps one NativeRenderer per service. Almost every public call goes through Send, which starts
 * the renderer if needed, turns the payload into JSON with Newtonsoft and posts the action name
 * with the session id; it logs and swallows any exception. The calls that need an answer go
 * through Request instead, which returns the renderer's reply text as a task, and the callers
 * deserialize that JSON, turning a null reply into an empty or null result. Request catches
 * nothing, so its failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Player;
using Dravavik.Common.Models.Resources;
using Dravavik.Player.Renderer;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// The client's side of the video renderer: each player call becomes one command for the
    /// renderer (its action, the player session and the call's values as JSON); the calls that
    /// need an answer wait for the renderer's reply. What the renderer reports comes back through
    /// OnNotification with the report's JSON.
    /// </summary>
    public class PlayerService : IPlayerService
    {
        /// <summary>
        /// Created unstarted; Init starts it the first time a command or request goes out.
        /// </summary>
        private readonly NativeRenderer _renderer = new NativeRenderer();
        private readonly ISystemLogger _logger;

        public PlayerService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetSystemLogger("MediaPlayer");
            // The renderer's action and session id are dropped here: subscribers get a new, empty
            // Message and only the payload JSON.
            _renderer.Notification += (action, sessionId, payload) => OnNotification?.Invoke(new Message(), payload);
        }

        public event Action<Message, string> OnNotification;

        /// <summary>
        /// Calling it again does nothing once the renderer is initialized. Send and Request both
        /// call it first, so calling it up front is optional.
        /// </summary>
        public void Init()
        {
            if (!_renderer.IsInitialized)
            {
                _renderer.Initialize();
            }
        }

        /// <summary>
        /// InitializeGST is a renderer command, but DisposeGST shuts the renderer down directly and
        /// not through Send, so its exceptions are neither caught nor logged.
        /// </summary>
        public void InitializeGST() => Send(MessageActions.InitializeGST, null);

        public void DisposeGST() => _renderer.Shutdown();

        public void DestroyPlayer() => Send(MessageActions.DestroyPlayer, null);

        public void NotifyLogoff() => Send(MessageActions.Logoff, null);

        /// <summary>
        /// Only an explicit false clears the aspect ratio. True and null both send AspectRatio with
        /// the flag in the payload, e.g. null gives {"flag":null}.
        /// </summary>
        public void ApplyAspectRatio(bool? flag, string sessionId = null) =>
            Send(flag == false ? MessageActions.ClearAspectRatio : MessageActions.AspectRatio, sessionId, new { flag });

        public void Play(string sessionId, UIModel uIModel) => Send(MessageActions.Play, sessionId, uIModel);
        public void Pause(string sessionId, UIModel uIModel) => Send(MessageActions.Pause, sessionId, uIModel);
        public void Stop(string sessionId) => Send(MessageActions.Stop, sessionId);
        public void Rewind(string sessionId, UIModel uiModel) => Send(MessageActions.Rewind, sessionId, uiModel);
        public void StepForward(string sessionId, UIModel uiModel) => Send(MessageActions.StepForward, sessionId, uiModel);
        public void StepBackward(string sessionId, UIModel uiModel) => Send(MessageActions.StepBackward, sessionId, uiModel);
        /// <summary>
        /// An anonymous payload takes its JSON property names from the parameter names, casing
        /// included: uIModel here, uiModel in SlowForward and SlowRewind.
        /// </summary>
        public void FastForward(string sessionId, double speed, UIModel uIModel) => Send(MessageActions.FastForward, sessionId, new { speed, uIModel });
        public void FastRewind(string sessionId, double speed, UIModel uIModel) => Send(MessageActions.FastRewind, sessionId, new { speed, uIModel });
        public void SlowForward(string sessionId, double speed, UIModel uiModel) => Send(MessageActions.SlowForward, sessionId, new { speed, uiModel });
        public void SlowRewind(string sessionId, double speed, UIModel uiModel) => Send(MessageActions.SlowRewind, sessionId, new { speed, uiModel });

        public void PlayRecording(string sessionId, string url, string timeRange, bool onVIFMode, bool direction, UIModel uiModel) =>
            Send(MessageActions.PlayRecording, sessionId, new { url, timeRange, onVIFMode, direction, uiModel });

        public void SeekPlayer(string sessionId, UIModel uIModel, string timerange, bool direction, double speed) =>
            Send(MessageActions.SeekPlayer, sessionId, new { uIModel, timerange, direction, speed });

        public void RequestSwitchResolution(string sessionId, StreamingInfoModel streamingInfo) => Send(MessageActions.SwitchResolution, sessionId, streamingInfo);
        public void RequestVideoInfo(string sessionId) => Send(MessageActions.VideoInfo, sessionId);
        /// <summary>
        /// ShowMask and ApplyMask share the Masking action and differ only in their payload:
        /// {showMasking} here, the MaskInfo's own fields below.
        /// </summary>
        public void ShowMask(string sessionId, bool showMasking) => Send(MessageActions.Masking, sessionId, new { showMasking });
        public void ApplyMask(string sessionId, MaskInfo maskInfo) => Send(MessageActions.Masking, sessionId, maskInfo);
        public void Snapshot(string sessionId, string filePath, string fileType) => Send(MessageActions.Snapshot, sessionId, new { filePath, fileType });
        public void ShowAnalytics(string sessionId, bool show) => Send(MessageActions.ShowAnalytics, sessionId, new { show });

        public void UpdateAIServerData(string sessionId, Guid videoSourceId, VideoAIServerInfo videoAIServerInfo) =>
            Send(MessageActions.UpdateAIServerData, sessionId, new { videoSourceId, videoAIServerInfo });

        public void DewarpView(string sessionId, DewarpModel dewarpModel) => Send(MessageActions.Dewarp, sessionId, dewarpModel);
        public void NotifyVideoChannelUpdate(string sessionId, UIModel uiModel) => Send(MessageActions.VideoChannelUpdate, sessionId, uiModel);
        public void NotifyAudioChannelUpdate(string sessionId, UIModel uiModel) => Send(MessageActions.AudioChannelUpdate, sessionId, uiModel);

        /// <summary>
        /// Creating and deleting a sync group carries no session (null); AddToSyncGroup and
        /// SetReferencePlayer go to one player session, with the group in the payload.
        /// </summary>
        public void CreateSyncGroup(string groupId) => Send(MessageActions.CreateSyncGroup, null, new { groupId });
        public void DeleteSyncGroup(string groupId) => Send(MessageActions.DeleteSyncGroup, null, new { groupId });
        public void AddToSyncGroup(string groupId, string sessionId) => Send(MessageActions.AddToSyncGroup, sessionId, new { groupId });
        public void NotifySyncActive(string sessionId, string currentTime, string groupId) => Send(MessageActions.SetReferencePlayer, sessionId, new { currentTime, groupId });

        /// <summary>
        /// These calls take the session from the model. A null model gives a null session id
        /// instead of an exception; in PlayAudio it also gives a null payload.
        /// </summary>
        public void PlayAudio(UIModel uIModel) => Send(MessageActions.PlayAudio, uIModel?.SessionId, uIModel);
        public void PauseAudio(string sessionId) => Send(MessageActions.PauseAudio, sessionId);
        public void PlayAudioRecording(UIModel uIModel, bool direction) => Send(MessageActions.PlayAudioRecording, uIModel?.SessionId, new { uIModel, direction });

        public void AudioSeekPlayer(string sessionId, string url, string timeRange, bool direction, double speed) =>
            Send(MessageActions.AudioSeekPlayer, sessionId, new { url, timeRange, direction, speed });

        /// <summary>
        /// Sends one AudioVolumeChange command per session, and no ids send nothing. Each Send logs
        /// its own failure, so one failing session doesn't stop the rest. An explicit null array
        /// throws here, whereas PreStop and PostStop treat null as empty.
        /// </summary>
        public void AudioVolumeChange(double volume, params string[] sessionIds)
        {
            foreach (var sessionId in sessionIds)
            {
                Send(MessageActions.AudioVolumeChange, sessionId, new { volume });
            }
        }

        public void AudioStepForward(string sessionId) => Send(MessageActions.AudioStepForward, sessionId);
        public void AudioStepBackward(string sessionId) => Send(MessageActions.AudioStepBackward, sessionId);
        public void AudioSlowForward(string sessionId, double playerSpeed) => Send(MessageActions.AudioSlowForward, sessionId, new { playerSpeed });
        public void AudioSlowRewind(string sessionId, double playerSpeed) => Send(MessageActions.AudioSlowRewind, sessionId, new { playerSpeed });
        public void AudioFastForward(string sessionId, double playerSpeed) => Send(MessageActions.AudioFastForward, sessionId, new { playerSpeed });
        /// <summary>
        /// The payload property here is tempSpeed, not playerSpeed as in the other audio speed
        /// calls.
        /// </summary>
        public void AudioFastRewind(string sessionId, double tempSpeed) => Send(MessageActions.AudioFastRewind, sessionId, new { tempSpeed });

        /// <summary>
        /// Sends the model together with the optional id; the async variant below sends the bare
        /// model.
        /// </summary>
        public void CaptureAudio(UIModel uiModel, Guid? id = default) => Send(MessageActions.CaptureAudio, uiModel?.SessionId, new { uiModel, id });
        /// <summary>
        /// The token is checked once, before anything is sent, and a cancelled token throws
        /// OperationCanceledException straight from the call. The send itself is synchronous, and
        /// the returned task is always already complete.
        /// </summary>
        public Task CaptureAudioAsync(UIModel uiModel, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            Send(MessageActions.CaptureAudio, uiModel?.SessionId, uiModel);
            return Task.CompletedTask;
        }
        public void ReleaseAudio(string sessionId) => Send(MessageActions.ReleaseAudio, sessionId);

        public void AddChannel(string sessionId, string timeRange, bool onvif, bool direction, params UIModel[] uiModels) =>
            Send(MessageActions.AddChannel, sessionId, new { timeRange, onvif, direction, uiModels });

        public void RemoveChannel(string sessionId, params string[] audioSessionIds) => Send(MessageActions.RemoveChannel, sessionId, new { audioSessionIds });

        /// <summary>
        /// Completes when the renderer has acknowledged the stop of every session.
        /// </summary>
        public Task PreStop(params string[] playerHandles) =>
            Task.WhenAll(Array.ConvertAll(playerHandles ?? Array.Empty<string>(), v => Request("PreStop", v, null, CancellationToken.None)));

        /// <summary>
        /// Sends one Cleanup command per handle without waiting for a reply; a null array counts as
        /// empty.
        /// </summary>
        public void PostStop(params string[] playerHandles)
        {
            foreach (var handle in playerHandles ?? Array.Empty<string>())
            {
                Send(MessageActions.Cleanup, handle);
            }
        }

        /// <summary>
        /// Request takes plain strings, and nameof keeps them equal to the MessageActions names
        /// that Send produces with ToString. The reply is itself JSON, so a quoted string comes
        /// back unquoted, e.g. "\"abc\"" gives abc, and a null reply is read as the literal null,
        /// giving null.
        /// </summary>
        public async Task<string> GetThumbnailContent(string sessionId, string content, CancellationToken token) =>
            JsonConvert.DeserializeObject<string>(await Request(nameof(MessageActions.ConvertThumbnail), sessionId, content, token) ?? "null");

        /// <summary>
        /// A null reply becomes an empty list instead of null; the same holds for Get360LensTypes.
        /// </summary>
        public async Task<IEnumerable<string>> Get360Providers() =>
            JsonConvert.DeserializeObject<List<string>>(await Request(nameof(Get360Providers), null, null, CancellationToken.None) ?? "[]");

        public async Task<IEnumerable<string>> Get360LensTypes() =>
            JsonConvert.DeserializeObject<List<string>>(await Request(nameof(Get360LensTypes), null, null, CancellationToken.None) ?? "[]");

        /// <summary>
        /// A null reply becomes an empty array.
        /// </summary>
        public async Task<ViewConfig[]> GetDewarpContent(string sessionId, ViewType viewType, CancellationToken token) =>
            JsonConvert.DeserializeObject<ViewConfig[]>(await Request(nameof(MessageActions.DewarpInfoRequest), sessionId, new { viewType }, token) ?? "[]");

        /// <summary>
        /// Every exception, including one from Init or from serializing, is logged with the action
        /// and session and then swallowed, so fire-and-forget callers never see a failed command. A
        /// null payload goes out as null, not as the text "null".
        /// </summary>
        private void Send(MessageActions action, string sessionId, object payload = null)
        {
            try
            {
                Init();
                _renderer.Send(action.ToString(), sessionId, payload == null ? null : JsonConvert.SerializeObject(payload));
            }
            catch (Exception e)
            {
                _logger.Error($"Player command {action} failed for session {sessionId}", e);
            }
        }

        /// <summary>
        /// Unlike Send, this catches nothing. A failure in Init or in serializing throws to the
        /// caller, and the renderer's task carries its own faults. The token is handed to the
        /// renderer unchanged.
        /// </summary>
        private Task<string> Request(string action, string sessionId, object payload, CancellationToken token)
        {
            Init();
            return _renderer.Request(action, sessionId, payload == null ? null : JsonConvert.SerializeObject(payload), token);
        }
    }
}

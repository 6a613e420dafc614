/*
 * Controls video and audio playback for sessions, each named by a session id string. It covers the
 * player lifetime (Init, InitializeGST, DisposeGST, DestroyPlayer), trick play (play, pause,
 * rewind, step, slow and fast speeds, seek), masks, analytics, dewarping, snapshots, thumbnails
 * and audio channels. Sync groups share a string group id across create, add, notify and delete.
 * Results come back as tasks or through the OnNotification event.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Player;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Contracts
{
    public interface IPlayerService
    {
        void Init();

        /// <summary>
        /// Raised with a Message and a string, so subscribers receive notifications from the
        /// player.
        /// </summary>
        event Action<Message, string> OnNotification;

        /// <summary>
        /// flag is a nullable bool, and sessionId is optional with a default of null.
        /// </summary>
        void ApplyAspectRatio(bool? flag, string sessionId = null);

        void DestroyPlayer();

        void FastForward(string sessionId, double speed, UIModel uIModel);

        void FastRewind(string sessionId, double speed, UIModel uIModel);

        /// <summary>
        /// InitializeGST and DisposeGST further down form a pair that is separate from Init and
        /// DestroyPlayer.
        /// </summary>
        void InitializeGST();

        void Pause(string sessionId, UIModel uIModel);

        void Play(string sessionId, UIModel uIModel);

        /// <summary>
        /// Carries a URL, a time range string, an ONVIF mode flag and a direction flag, and the
        /// same set appears again in AddChannel.
        /// </summary>
        void PlayRecording(string sessionId, string url, string timeRange, bool onVIFMode, bool direction, UIModel uiModel);
        void RequestSwitchResolution(string sessionId, StreamingInfoModel streamingInfo);

        void RequestVideoInfo(string sessionId);

        void Rewind(string sessionId, UIModel uiModel);

        void SeekPlayer(string sessionId, UIModel uIModel, string timerange, bool direction, double speed);

        void ShowMask(string sessionId, bool showMasking);

        void SlowForward(string sessionId, double speed, UIModel uiModel);

        void SlowRewind(string sessionId, double speed, UIModel uiModel);

        void Snapshot(string sessionId, string filePath, string fileType);

        void StepBackward(string sessionId, UIModel uiModel);

        void StepForward(string sessionId, UIModel uiModel);

        void Stop(string sessionId);

        void DisposeGST();
        /// <summary>
        /// Stopping is split into an awaitable PreStop and a synchronous PostStop, and both take
        /// any number of player handles, zero included.
        /// </summary>
        Task PreStop(params string[] playerHandles);
        void PostStop(params string[] playerHandles);
        void PauseAudio(string sessionId);

        void PlayAudio(UIModel uIModel);

        void AudioSeekPlayer(string sessionId, string url, string timeRange, bool direction, double speed);

        /// <summary>
        /// volume comes first because sessionIds is a params array, which lets one call set the
        /// volume for several sessions.
        /// </summary>
        void AudioVolumeChange(double volume, params string[] sessionIds);
        void ApplyMask(string sessionId, MaskInfo maskInfo);
        /// <summary>
        /// The explicit public modifier is allowed on interface members in C# 8 and means the same
        /// as leaving it out.
        /// </summary>
        public void CreateSyncGroup(string groupId);
        public void DeleteSyncGroup(string groupId);
        void AddToSyncGroup(string groupId, string sessionId);
        /// <summary>
        /// Returns the thumbnail content as a string and can be cancelled through the token.
        /// </summary>
        Task<string> GetThumbnailContent(string sessionId, string content, CancellationToken token);

        void ShowAnalytics(string sessionId, bool show);

        /// <summary>
        /// Passes the video source Guid together with its VideoAIServerInfo for the given session.
        /// </summary>
        void UpdateAIServerData(string sessionId, Guid videoSourceId, VideoAIServerInfo videoAIServerInfo);

        void NotifySyncActive(string sessionId, string currentTime, string groupId);

        void AudioStepForward(string sessionId);

        void AudioStepBackward(string sessionId);

        void AudioSlowForward(string sessionId, double playerSpeed);

        void AudioSlowRewind(string sessionId, double playerSpeed);

        void AudioFastForward(string sessionId, double playerSpeed);

        void AudioFastRewind(string sessionId, double tempSpeed);

        void PlayAudioRecording(UIModel uIModel, bool direction);

        void DewarpView(string sessionId, DewarpModel dewarpModel);

        Task<IEnumerable<string>> Get360Providers();

        Task<IEnumerable<string>> Get360LensTypes();

        /// <summary>
        /// Returns an array of ViewConfig for the chosen ViewType and can be cancelled through the
        /// token.
        /// </summary>
        Task<ViewConfig[]> GetDewarpContent(string sessionId, ViewType viewType, CancellationToken token);

        void NotifyVideoChannelUpdate(string sessionId, UIModel uiModel);

        void NotifyAudioChannelUpdate(string sessionId, UIModel uiModel);

        /// <summary>
        /// id is a nullable Guid that defaults to null, so it may be left out.
        /// </summary>
        void CaptureAudio(UIModel uiModel, Guid? id = default);

        void ReleaseAudio(string sessionId);

        /// <summary>
        /// Accepts any number of UIModel objects for one session, along with the playback time
        /// range and the ONVIF and direction flags.
        /// </summary>
        void AddChannel(string sessionId, string timeRange, bool onvif, bool direction, params UIModel[] uiModels);

        /// <summary>
        /// Takes the audio session ids as a params array, so one call can remove several channels.
        /// </summary>
        void RemoveChannel(string sessionId, params string[] audioSessionIds);
        /// <summary>
        /// The awaitable, cancellable form of CaptureAudio, and it takes no optional id.
        /// </summary>
        Task CaptureAudioAsync(UIModel uiModel, CancellationToken token);
        void NotifyLogoff();
    }

}

/*
 * Gathers the state a video player needs for one command: the action, player state and mode, live
 * and recording streams, audio, seek and speed, masks, dewarp, bookmarks and many flags. GetClone
 * makes a deep copy by writing the model to JSON and reading it back. Only what Json.NET writes
 * survives that copy, and LinkedAudioModels nests further UIModel instances inside the copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.VMDC;

namespace Dravavik.Common.Models
{
    public class UIModel
    {
        public ActionType ActionType { get; set; }
       
        public DewarpModel DewarpModel { get; set; }
        public string RecordingUrl { get; set; }
        public string RecordingStartTime { get; set; }

        /// <summary>
        /// Starts as an empty MaskInfo, so a freshly built model never has a null MasksInfo.
        /// </summary>
        public MaskInfo MasksInfo { get; set; } = new MaskInfo();
        public PlayerStates PlayerState { get; set; }

        public List<RecordingInfo> RecordingSectionsInfo { get; set; }
        public string PlaybackFrameUri { get; set; }

        public RecordingStream RecordingStream { get; set; }
    

        
        public List<BookmarkDetails> BookmarkDetails { get; set; }
        
        public bool UnPauseState { get; set; }
        
        public bool IsPlayBackVideoSource { get; set; }

        /// <summary>
        /// A plain DateTime, so an unset seek time reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime SeekTime { get; set; }
      
        public bool IsPLCCommand { get; set; }
      
        public bool SubscribeVideoInfo { get; set; }

        // added to notify to player, streaming paused state event is from server
        //or from player itself
        public bool? IsSoftPaused { get; set; }

        /// <summary>
        /// Nullable, so an unset value can be told apart from false.
        /// </summary>
        public bool? IsStreamingFromDevice { get; set; }

        public bool IsAllowPlayBackMode { get; set; }

        public bool IsAllowLiveMode { get; set; }

        public bool IsExportMedia { get; set; }

        public bool ReconnectRequested { get; set; }
        public double Speed { get; set; }

        public PlayerMode PlayerMode { get; set; }
        public bool IsSeekRequested { get; set; }
        public bool IsSeekRequestedOnEOS { get; set; }
        public bool IsSync { get; set; }

        public VideoAIServerInfo VideoAIServerInfo { get; set; }

        public bool IsVdmcCommand { get; set; }

        public StreamingInfoModel RecordingInfoModel { get; set; }
        public StreamingInfoModel StreamingInfo { get; set; }

        public PlayerStates PreviousState { get; set; }


        public bool IsVmdcResource { get; set; }

        /// <summary>
        /// Deep copy through a JSON round trip, so nested lists and models become new objects. Any
        /// member that Json.NET skips or cannot rebuild comes back at its default, and the cost
        /// grows with the size of lists such as BookmarkDetails and LinkedAudioModels.
        /// </summary>
        public UIModel GetClone()
        {
            var serializedObject = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<UIModel>(serializedObject);
        }

        public List<StreamingInfoModel> StreamingInfoModels { get; set; }

        public AudioStreamingInfoModel AudioStreamingInfo { get; set; }

        public AudioStreamingInfoModel AudioRecordingInfo { get; set; }

        public bool SkipCommand { get; set; }

        /// <summary>
        /// Holds further UIModel instances, so GetClone copies them recursively as well.
        /// </summary>
        public List<UIModel> LinkedAudioModels { get; set; }

        public string SessionId { get; set; }

        public double Volume { get; set; }

        public Guid ResourceId { get; set; }
    }
}

/*
 * Backs the networking page of the user settings dialog, where the user picks the streaming
 * protocol for live video and for playback video. The constructor resolves the generic service and
 * wires authorization. Init then waits on the system defaults stream, which rebuilds both choice
 * lists with the server default marked and fills the selections from the saved user settings or
 * from those defaults. A JSON round-trip copy of the page serves as a baseline: IsDirty compares
 * the two selections against it, Reset copies them back from it, and Save writes them into the
 * local settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;
using Prism.Ioc;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Models.App.UserSettings.Enums;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class NetworkSettingsVm : SettingsVmBase
    {
        private readonly IGenericService _genericService;

        private StreamingProtocol _selectedLiveStreamProtocol;
        private StreamingProtocol _selectedPlaybackStreamProtocol;

        /// <summary>
        /// Keys are the selectable protocols and values are their display text; the playback list
        /// offers TCP and HTTP, and the live list adds UDP.
        /// </summary>
        private Dictionary<StreamingProtocol, string> _playbackStreamProtocols;
        private Dictionary<StreamingProtocol, string> _livebackStreamProtocols;

        private static string DefaultProtocolFormatString = "Default ({0})";
        /// <summary>
        /// These are static, so every instance of this page shares them, clones included; TCP is
        /// used until the system defaults stream delivers a value.
        /// </summary>
        private static StreamingProtocol _defaultLiveStreamProtocol = StreamingProtocol.TCP;
        private static StreamingProtocol _defaultPlaybackStreamProtocol = StreamingProtocol.TCP;

        public NetworkSettingsVm()
        {
            _genericService = ContainerLocator.Container.Resolve<IGenericService>();
            SubscribeLocaleChange();
            Order = 3;
            IconKey = IconKeys.Networking;
            Help = "Configure the network protocol used for video streaming from NVR to the local client computer.Access to this option can be disabled by user authorization.";
            Header = "networking";
            // ValidateAuthZ ignores the pushed flag and rereads the authorization service's
            // AllowUserSettings each time.
            GetAuthZStream().Subscribe(ValidateAuthZ);
            
        }

        [JsonProperty()]
        public StreamingProtocol SelectedLiveStreamProtocol
        {
            get => _selectedLiveStreamProtocol;
            set => SetProperty(ref _selectedLiveStreamProtocol, value);
        }

        [JsonProperty()]
        public StreamingProtocol SelectedPlaybackStreamProtocol
        {
            get => _selectedPlaybackStreamProtocol;
            set => SetProperty(ref _selectedPlaybackStreamProtocol, value);
        }

        public Dictionary<StreamingProtocol, string> PlaybackStreamProtocolList
        {
            get => _playbackStreamProtocols;
            set => SetProperty(ref _playbackStreamProtocols, value);
        }

        public Dictionary<StreamingProtocol, string> LiveStreamProtocolList
        {
            get => _livebackStreamProtocols;
            set => SetProperty(ref _livebackStreamProtocols, value);
        }

        public override void Init(UserSettingsModel userSettings)
        {
            // Each value the stream delivers reruns this body, so the static defaults, both lists,
            // the selections and the baseline follow the latest server defaults; a null value
            // changes nothing.
            _genericService.SystemDefaultSettingsStream.Subscribe(new Action<SystemDefaultSettings>(delegate (SystemDefaultSettings t)
            {
                if (t != null)
                {
                    _defaultLiveStreamProtocol = t.Streaming.Live.MapToStreamingProtocol();
                    _defaultPlaybackStreamProtocol = t.Streaming.Playback.MapToStreamingProtocol();
                    CreateLiveStreamProtocolList();
                    CreatePlaybackStreamProtocolList();
                    // A nonzero stored live protocol counts as a user choice, and both stored
                    // protocols are then taken as they are. Zero counts as unset, and both
                    // defaults are written into the model and selected. Only the live value
                    // decides, so a zero playback value next to a set live one is kept.
                    if (userSettings?.LocalSettings?.LiveStreaming != 0)
                    {
                        SelectedLiveStreamProtocol = userSettings.LocalSettings.LiveStreaming;
                        SelectedPlaybackStreamProtocol = userSettings.LocalSettings.PlaybackStreaming;
                    }
                    else
                    {
                        SelectedLiveStreamProtocol = (userSettings.LocalSettings.LiveStreaming = _defaultLiveStreamProtocol);
                        SelectedPlaybackStreamProtocol = (userSettings.LocalSettings.PlaybackStreaming = _defaultPlaybackStreamProtocol);
                    }
                    // The baseline is retaken so it holds the selections just applied, and the
                    // page does not report changes the user never made.
                    UpdateClonedObject();
                }
            }));
            // This snapshot is taken right away, possibly before the subscription has set the
            // selections, and serves as the baseline for IsDirty and Reset until the subscription
            // takes a fresh one.
            UpdateClonedObject();
        }

        protected override void UpdateClonedObject()
        {
            // Newtonsoft builds the copy through the parameterless constructor, so the clone also
            // resolves the service and subscribes to locale and authorization changes.
            Cloned = JsonConvert.DeserializeObject<NetworkSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            // Nothing is written when the service, its user settings or their local settings are
            // null.
            if (userSettingsService?.UserSettings?.LocalSettings == null)
            {
                return;
            }

            userSettingsService.UserSettings.LocalSettings.LiveStreaming = SelectedLiveStreamProtocol;
            userSettingsService.UserSettings.LocalSettings.PlaybackStreaming = SelectedPlaybackStreamProtocol;
        }

        public override void Reset()
        {
            // Only the two selections are restored; the choice lists stay as the last defaults
            // built them.
            var cloned = (NetworkSettingsVm)Cloned;
            SelectedLiveStreamProtocol = cloned.SelectedLiveStreamProtocol;
            SelectedPlaybackStreamProtocol = cloned.SelectedPlaybackStreamProtocol;
        }

        /// <summary>
        /// With no baseline the cast yields null, Equals returns true, and the page reports no
        /// changes.
        /// </summary>
        public override bool IsDirty => !Equals(Cloned as NetworkSettingsVm);

        /// <summary>
        /// Only the two selected protocols are compared, and a null other counts as equal.
        /// </summary>
        public bool Equals(NetworkSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }

            return SelectedLiveStreamProtocol == other.SelectedLiveStreamProtocol
                   && SelectedPlaybackStreamProtocol == other.SelectedPlaybackStreamProtocol;
        }

        private void ValidateAuthZ(bool state)
        {
            IsEnabled = _authZService.AllowUserSettings;
        }

        private void CreateLiveStreamProtocolList()
        {
            LiveStreamProtocolList = new Dictionary<StreamingProtocol, string>
            {
                {StreamingProtocol.UDP, GetProtocolDisplayName(StreamingProtocol.UDP, _defaultLiveStreamProtocol)},
                {StreamingProtocol.TCP, GetProtocolDisplayName(StreamingProtocol.TCP, _defaultLiveStreamProtocol)},
                {StreamingProtocol.HTTP, GetProtocolDisplayName(StreamingProtocol.HTTP, _defaultLiveStreamProtocol)}
            };
        }

        private void CreatePlaybackStreamProtocolList()
        {
            PlaybackStreamProtocolList = new Dictionary<StreamingProtocol, string>
            {
                {StreamingProtocol.TCP, GetProtocolDisplayName(StreamingProtocol.TCP, _defaultPlaybackStreamProtocol)},
                {StreamingProtocol.HTTP, GetProtocolDisplayName(StreamingProtocol.HTTP, _defaultPlaybackStreamProtocol)}
            };
        }

        /// <summary>
        /// The server default gets the format string and the other protocols get their enum name:
        /// with TCP as default, TCP becomes "Default (TCP)" and HTTP stays "HTTP". Values outside
        /// the three cases get their plain enum name.
        /// </summary>
        private static string GetProtocolDisplayName(StreamingProtocol protocol,
            StreamingProtocol defaultProtocol)
        {
            switch (protocol)
            {
                case StreamingProtocol.UDP:
                    if (protocol == defaultProtocol) return String.Format(DefaultProtocolFormatString, StreamingProtocol.UDP.ToString());
                    return StreamingProtocol.UDP.ToString();
                case StreamingProtocol.TCP:
                    if (protocol == defaultProtocol) return String.Format(DefaultProtocolFormatString, StreamingProtocol.TCP.ToString());
                    return StreamingProtocol.TCP.ToString();
                case StreamingProtocol.HTTP:
                    if (protocol == defaultProtocol) return String.Format(DefaultProtocolFormatString, StreamingProtocol.HTTP.ToString());
                    return StreamingProtocol.HTTP.ToString();
                default:
                    return protocol.ToString();
            }
        }
    }
}

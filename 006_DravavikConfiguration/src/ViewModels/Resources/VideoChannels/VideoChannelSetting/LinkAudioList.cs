/*
 * Row model for one audio linked to a video channel. It exposes a delete command and a Name that
 * raises notifications. SubscribeChangeNotifs must run after Name is loaded.
 */
using Newtonsoft.Json;
using System.Windows.Input;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// To add the linked audios in the video Channel setting
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LinkAudioList : ChangeNotifier
    {
        public ICommand DeleteLinkAudioCommand { get; set; }
        public string Id { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Captures Name now, so later edits count as changes only while Name differs from this
        /// snapshot.
        /// </summary>
        internal void SubscribeChangeNotifs()
        {
            var name = this.Name;
            RegisterProp(nameof(Name), () => this.Name != name);
        }
    }
}

/*
 * View model for one PTZ preset: LoadModel fills it from a Presets record plus any PresetDetails
 * entry with the same token, and GetModel turns it back into a Presets record. After loading,
 * RegisterChanges takes a snapshot of the stay duration so that later edits count as changes. The
 * command properties are not set in this file.
 */
using System;
using System.Linq;
using Dravavik.Common.Models;
using Newtonsoft.Json;
using Dravavik.Common.Helpers;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PtzPresetSettingVm : ChangeNotifier, ISupportLazyLoading
    {
        private bool _isInEditMode;
        private string _presetName;
        private string _shortcut;
        private int _stayDuration;

        public DelegateCommand<PtzPresetSettingVm> DeletePTZPresetCommand { get; set; }
        public DelegateCommand<PtzPresetSettingVm> EditPTZPresetCommand { get; set; }
        /// <summary>
        /// A new Guid is created on each LoadModel call, and GetModel does not include it, so it
        /// only tells view model instances apart.
        /// </summary>
        public Guid Id { get; set; }
        public bool IsHome { get; set; }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set { SetProperty(ref _isInEditMode, value); }
        }

        public bool IsMarked { get; set; }

        public string PresetName
        {
            get { return _presetName; }
            set { SetProperty(ref _presetName, value); }
        }

        public string PresetToken { get; set; }
        public DelegateCommand<PtzPresetSettingVm> PTZGoToPresetCommand { get; set; }
        public DelegateCommand<PtzPresetSettingVm> RemoveTourPresetCommand { get; set; }
        public DelegateCommand<PtzPresetSettingVm> SavePTZPresetCommand { get; set; }

        public string ShortcutNumber
        {
            get { return _shortcut; }
            set { SetProperty(ref _shortcut, value); }
        }

        public Speed Speed { get; set; }

        public int StayDuration
        {
            get { return _stayDuration; }
            set { SetProperty(ref _stayDuration, value); }
        }

        /// <summary>
        /// Name and shortcut are left out of the result; only token, home flag, speed and stay time
        /// are written back.
        /// </summary>
        public Presets GetModel()
        {
            return new Presets
            {
                Token = PresetToken,
                IsHome = IsHome,
                Speed = Speed,
                StayTime = TimeSpan.FromSeconds(StayDuration).ToXmlString()
            };
        }

        public void LoadModel(Presets p, System.Collections.Generic.List<PresetDetails> presetList)
        {
            // If the list is null or has no entry with this token, details is null.
            var details = presetList?.FirstOrDefault(d => d.PresetToken == p.Token);
            Id = Guid.NewGuid();
            PresetToken = p.Token;

            PresetName = details?.PresetName;
            // With no details, the name stays null and the shortcut becomes an empty string.
            ShortcutNumber = details?.ShortcutNumber?.ToString() ?? string.Empty;
            
            Speed = p.Speed;
            IsHome = p.IsHome ?? false;
            // The int cast drops fractional seconds, so a stay time of 12.7 seconds loads as 12.
            StayDuration = (int)p.StayTime.ConvertToTimeSpanFromIsoTime().TotalSeconds;

            // Registering after all the values are assigned keeps the loaded values from counting
            // as edits.
            RegisterChanges();
        }

        public void RegisterChanges()
        {
            // The local copy holds the value at registration time, and the predicate compares the
            // live value against it.
            var snapDuration = StayDuration;
            RegisterProp(nameof(StayDuration), () => StayDuration != snapDuration);
        }

        /// <summary>
        /// Sets only name, shortcut and token, and neither creates an Id nor registers changes.
        /// </summary>
        internal void LoadModel(PresetDetails v)
        {
            PresetName = v.PresetName;
            ShortcutNumber = v.ShortcutNumber?.ToString();
            PresetToken = v.PresetToken;
        }
    }
}

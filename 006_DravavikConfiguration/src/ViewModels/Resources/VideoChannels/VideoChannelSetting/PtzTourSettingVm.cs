/*
 * View model for a PTZ tour and its ordered preset view models. LoadModel copies a
 * PTZPresetTourDetails record and a supplied preset list, then registers change tracking. GetModel
 * builds the record back, with each preset converted by its own GetModel. ResetChangeStatus
 * registers again, so the values at reset time become the new baseline.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dravavik.Common.Models;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    public class PtzTourSettingVm : ChangeNotifier, ISupportLazyLoading
    {
        private bool _autoPlay;
        private bool _isInEditMode;
        private ObservableCollection<PtzPresetSettingVm> _presets;
        private string _shortcutNumber;
        private string _tourName;
        public DelegateCommand<PtzTourSettingVm> AddPresetToTourCommand { get; set; }

        public bool AutoPlay
        {
            get { return _autoPlay; }
            set { SetProperty(ref _autoPlay, value); }
        }

        /// <summary>
        /// AutoStart is loaded and saved, but AutoPlay is not part of the model.
        /// </summary>
        public bool AutoStart { get; set; }
        public DelegateCommand<PtzTourSettingVm> DeletePTZTourPresetCommand { get; set; }
        public DelegateCommand<PtzTourSettingVm> EditPTZTourPresetCommand { get; set; }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set { SetProperty(ref _isInEditMode, value); }
        }

        public bool IsMarked { get; set; }

        public ObservableCollection<PtzPresetSettingVm> Presets
        {
            get { return _presets; }
            set { SetProperty(ref _presets, value); }
        }

        public DelegateCommand<PtzTourSettingVm> PTZPresetTourPlayCommand { get; set; }
        public int? RecurringTime { get; set; }

        public string ShortcutNumber
        {
            // A null backing field reads as empty, so the change snapshot and GetModel both see
            // empty text rather than null.
            get { return _shortcutNumber ?? string.Empty; }
            set { SetProperty(ref _shortcutNumber, value); }
        }

        public string Token { get; set; }

        public string TourName
        {
            get { return _tourName; }
            set { SetProperty(ref _tourName, value); }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Registrations are cleared after the base dispose so the stored closures no longer
            // hold snapshots of this instance.
            ClearRegistries();
            RegisterCollection(Presets, true);
        }

        public PTZPresetTourDetails GetModel()
        {
            int? shortcutNumber = null;
            // Empty or non-numeric text gives a null shortcut, for example "7" becomes 7 and "abc"
            // becomes null.
            if (int.TryParse(ShortcutNumber, out var n))
            {
                shortcutNumber = n;
            }
            
            return new PTZPresetTourDetails()
            {
                Name = TourName,
                AutoStart = AutoStart,
                RecurringTime = RecurringTime,
                ShortcutNumber = shortcutNumber,
                Token = Token,
                Presets = Presets?.Select(p => p.GetModel()).ToList()
            };
        }

        public void RegisterChanges()
        {
            // TourName and ShortcutNumber are compared against these captured values, and
            // ShortcutNumber is compared with ordinal string equality.
            var snap = TourName;
            RegisterProp(nameof(TourName), () => TourName != snap);
            var snapShortcut = ShortcutNumber;
            RegisterProp(nameof(ShortcutNumber), () => !string.Equals(ShortcutNumber, snapShortcut));

            RegisterCollection(Presets, true);
            RegisterCollection(Presets, false);
        }

        public override void ResetChangeStatus()
        {
            // Base reset runs first, then new snapshots are taken from the current values.
            base.ResetChangeStatus();
            RegisterChanges();
        }

        internal void LoadModel(PTZPresetTourDetails v, List<PtzPresetSettingVm> presetVm)
        {
            TourName = v.Name;
            ShortcutNumber = v.ShortcutNumber?.ToString() ?? string.Empty;
            // A null AutoStart in the record loads as false.
            AutoStart = v.AutoStart == true;
            RecurringTime = v.RecurringTime;
            Token = v.Token;
            // A null preset list becomes an empty collection, so Presets is never null after
            // loading.
            Presets = new ObservableCollection<PtzPresetSettingVm>(presetVm ?? new List<PtzPresetSettingVm>());
            RegisterChanges();
        }
    }
}

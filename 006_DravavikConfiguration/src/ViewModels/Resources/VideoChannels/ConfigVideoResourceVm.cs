using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels
{
    /// <summary>
    /// A video channel in a configuration view's grid. LoadPreset keeps the player settings saved with
    /// the channel's cell, and PresetNotifier hands them back when the view is saved. On a channel's
    /// settings page it is the channel's video, on which the mask tab draws its masks and the 360° tab
    /// shows the dewarped views.
    /// </summary>
    public class ConfigVideoResourceVm : VideoResourceVm, IConfigResource
    {
        private bool _showMaskContainer;
        private ObservableCollection<MaskDataVm> _maskDataVmCollection;
        private bool _is360ViewOverridden;

        public object MetaInfo { get; set; }

        public bool ShowCustomHeader { get; set; }

        public IChangeNotifier ChangeNotifier { get; }

        public PresetSettings PresetNotifier { get; private set; }

        ResourceModel IConfigResource.ResourceModel
        {
            get => ResourceModel;
            set => ResourceModel = value;
        }

        public void LoadPreset(ViewItem viewItem)
        {
            PresetNotifier = new PresetSettings(viewItem?.Settings);
        }

        /// <summary>
        /// Whether the masks are shown over the video for editing.
        /// </summary>
        public bool ShowMaskContainer
        {
            get => _showMaskContainer;
            set => SetProperty(ref _showMaskContainer, value);
        }

        public ObservableCollection<MaskDataVm> MaskDataVmCollection
        {
            get => _maskDataVmCollection;
            set => SetProperty(ref _maskDataVmCollection, value);
        }

        /// <summary>
        /// Run with the area drawn on the video.
        /// </summary>
        public ICommand AddMaskCommand { get; set; }

        /// <summary>
        /// Set while the 360° tab shows its own (unsaved) dewarp settings on the video.
        /// </summary>
        public bool Is360ViewOverridden
        {
            get => _is360ViewOverridden;
            set => SetProperty(ref _is360ViewOverridden, value);
        }

        /// <summary>
        /// The user's setting to keep the video's aspect ratio.
        /// </summary>
        public bool KeepVideoAspectRatio => Resolve<IUserSettingsService>()?.UserSettings?.RemoteSettings?.Bag?.KeepVideoAspectRatio ?? false;

        /// <summary>
        /// False stretches the video over the whole tile (masks are drawn on the full picture); true
        /// brings back the user's aspect-ratio setting.
        /// </summary>
        public void ApplyAspectRatio(bool apply) => _playerService?.ApplyAspectRatio(apply && KeepVideoAspectRatio, SessionId);

        public Task<IEnumerable<string>> Get360Providers() => _playerService.Get360Providers();

        public Task<IEnumerable<string>> Get360LensTypes() => _playerService.Get360LensTypes();

        /// <summary>
        /// Shows the 360° video dewarped as <paramref name="display"/>: at the position of the settings'
        /// first preset, or at the view's default position with <paramref name="setDefault"/>. False
        /// when there are no settings (360° mode off).
        /// </summary>
        public bool DisplayDewarpView(DewarpSettingsModel settings, ViewType display, bool setDefault)
        {
            if (settings is null)
            {
                return false;
            }

            var preset = settings.Presets?.FirstOrDefault(v => v != null);
            _playerService?.DewarpView(SessionId, new DewarpModel
            {
                Name = preset?.Name,
                DisplayType = display,
                DisplayActionType = setDefault ? Dravavik.Common.Models.Resources.DisplayActionType.DisplayView : Dravavik.Common.Models.Resources.DisplayActionType.DisplayPreset,
                MountPosType = settings.Mounting,
                LensType = settings.LensType,
                Provider = settings.Provider,
                Position = setDefault ? null : ToViewConfigs(preset?.Position),
                Is360ModeEnabled = true
            });
            return true;
        }

        /// <summary>
        /// Shows the plain (not dewarped) video.
        /// </summary>
        public void RemoveDewarpView() => _playerService?.DewarpView(SessionId, new DewarpModel { Is360ModeEnabled = false });

        /// <summary>
        /// "pan,tilt,zoom" triples, one per view, as the 360° tab stores a preset's position.
        /// </summary>
        private static ViewConfig[] ToViewConfigs(string position)
        {
            var values = position?.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray() ?? [];
            return Enumerable.Range(0, values.Length / 3)
                             .Select(i => new ViewConfig { Cell = i, Pan = values[3 * i], Tilt = values[3 * i + 1], Zoom = values[3 * i + 2] })
                             .ToArray();
        }

        /// <summary>
        /// The settings of the channel's cell as loaded (ViewItem.Settings).
        /// </summary>
        public class PresetSettings(object settings)
        {
            public object GetModel() => settings;
        }
    }
}

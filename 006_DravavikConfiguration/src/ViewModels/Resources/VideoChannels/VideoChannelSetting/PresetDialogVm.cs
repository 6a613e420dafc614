using Prism.Commands;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting
{
    /// <summary>
    /// Content of the add-presets-to-tour dialog: the camera's presets not yet in the tour, to pick;
    /// ApplyCommand gets the list, and can run only while one of them is selected.
    /// </summary>
    public class PresetDialogVm : LocaleVm
    {
        public DelegateCommand<List<SelectableVm<PresetDetails>>> ApplyCommand { get; set; }

        public DelegateCommand CloseCommand { get; set; }

        /// <summary>Token of the tour the dialog adds to.</summary>
        public string TourToken { get; private set; }

        private List<SelectableVm<PresetDetails>> _presets = new();
        public List<SelectableVm<PresetDetails>> Presets
        {
            get => _presets;
            set => SetProperty(ref _presets, value);
        }

        public void LoadPresets(List<PresetDetails> presets, string tourToken)
        {
            _presets.ForEach(p => p.PropertyChanged -= Preset_PropertyChanged);
            TourToken = tourToken;
            Presets = presets?.Select(p => new SelectableVm<PresetDetails>(p)).ToList() ?? new();
            _presets.ForEach(p => p.PropertyChanged += Preset_PropertyChanged);
            ApplyCommand?.RaiseCanExecuteChanged();
        }

        private void Preset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectableVm<PresetDetails>.IsSelected))
            {
                ApplyCommand?.RaiseCanExecuteChanged();
            }
        }
    }
}

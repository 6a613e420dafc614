/*
 * Edits a rule action that sends a PTZ camera to a preset. The user picks a PTZ-capable camera,
 * and its presets are then fetched asynchronously. Changing SelectedResourceModel starts the
 * fetch, the fetched list in PresetList runs SelectPreset, and SelectPreset sets SelectedPreset
 * and registers it as the change-tracking baseline. LoadModel stores the saved action in _action,
 * which SelectPreset reads to re-pick the saved preset token. GetModel packs the camera id and
 * preset token back into a PtzActionModel, and the item is flagged in error while no preset is
 * selected.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Contracts;
using Action = Dravavik.Configuration.Models.Action;
using ActionModel = Dravavik.Configuration.Models.Rules.ActionModel;
using PresetsModel = Dravavik.Configuration.Models.Rules.PresetsModel;
using PtzActionModel = Dravavik.Configuration.Models.Rules.PtzActionModel;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    /// <summary>
    /// Action item that moves a PTZ camera to one of its presets. The preset list is fetched
    /// (IRulesService.GetPresets) each time the camera changes.
    /// </summary>
    public class GoToPreset : ActionItemBase
    {
        private readonly IRulesService _rulesService;

        /// <summary>
        /// A name/id pair from ResourceModelList; the default pair (null key, empty Guid) means no
        /// camera is chosen yet, which OnItemSelected detects through the null Key.
        /// </summary>
        private KeyValuePair<string, Guid> _selectedResourceModel;
        private List<PresetsModel> _presetList;
        private PresetsModel _selectedPreset;
        private bool _isLoading;

        /// <summary>
        /// The saved action last given to LoadModel; while it is null SelectPreset takes the first
        /// preset, and Reset reloads from it when set.
        /// </summary>
        private Action _action;

        public GoToPreset(IRulesService rulesService, IResourceService resourceService)
        {
            Type = "PtzAction";
            Text = "Go To Preset";

            _rulesService = rulesService;
            // Only cameras with PTZ are offered, sorted by name; with none the item is disabled.
            ResourceModelList = resourceService.ResourceStreamModels.Where(v => v.ResourceType == ResourceType.Camera && v.AllowPTZMode)
                .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
                .OrderBy(v => v.Key).ToList();

            IsEnabled = ResourceModelList.Any();
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public List<KeyValuePair<string, Guid>> ResourceModelList { get; }

        public KeyValuePair<string, Guid> SelectedResourceModel
        {
            get => _selectedResourceModel;
            // Choosing a camera starts the preset fetch in OnSelectedResourceModelChanged.
            set => SetProperty(ref _selectedResourceModel, value, OnSelectedResourceModelChanged);
        }

        public List<PresetsModel> PresetList
        {
            get => _presetList;
            // A new list runs SelectPreset, so a fetched or cleared list re-picks the selection.
            set => SetProperty(ref _presetList, value, SelectPreset);
        }

        public PresetsModel SelectedPreset
        {
            get => _selectedPreset;
            // A null preset flags the item in error, and a chosen one clears the flag.
            set => SetProperty(ref _selectedPreset, value, () => SetError(_selectedPreset == null, false));
        }

        /// <summary>
        /// As an async void handler it catches the fetch failure itself; a failed fetch sets
        /// PresetList to null, and SelectPreset then yields a null preset and the error flag.
        /// </summary>
        private async void OnSelectedResourceModelChanged()
        {
            // The old preset belongs to the previous camera, so it is cleared before fetching;
            // this flags the error until the new list is applied.
            SelectedPreset = null;
            // An empty id is the default pair, meaning no camera is chosen, so nothing is fetched.
            if (_rulesService == null || SelectedResourceModel.Value == Guid.Empty) return;

            try
            {
                IsLoading = true;
                PresetList = await _rulesService.GetPresets(SelectedResourceModel.Value.ToString());
            }
            catch (Exception)
            {
                PresetList = null;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// A saved action re-selects its preset token (null if the camera no longer has it); a new
        /// action takes the first preset. The selection made here is the clean baseline.
        /// </summary>
        private void SelectPreset()
        {
            // Token of the saved preset as a string, to compare with PresetToken; it is null when
            // there is no action or no saved preset.
            string preset = _action?.Data?.Preset?.ToString();
            // Example: for a saved action on camera A with token "2", reloading camera A picks A's
            // preset with token "2", or null if A no longer has it; switching to camera B picks
            // B's first preset instead.
            SelectedPreset = _action != null && SelectedResourceModel.Value == _action.Data.SourceId
                ? PresetList?.FirstOrDefault(v => v.PresetToken == preset)
                : PresetList?.FirstOrDefault();

            // The preset chosen here is the baseline, and the property counts as changed once
            // SelectedPreset differs from it.
            var selected = SelectedPreset;
            RegisterProp(nameof(SelectedPreset), () => SelectedPreset != selected);
        }

        public override void LoadModel(Action action)
        {
            // Drops the change checks of an earlier load before new baselines are registered.
            ClearRegistries();

            _action = action;
            // A saved camera that is not in the list gives the default pair with an empty id.
            var resource = ResourceModelList.FirstOrDefault(v => v.Value == _action?.Data?.SourceId);
            // If the same camera is already chosen, the preset is re-picked from the list already
            // fetched; otherwise the new camera starts a fetch that ends in SelectPreset.
            if (resource.Value == SelectedResourceModel.Value)
                SelectPreset();
            else
                SelectedResourceModel = resource;

            // The camera baseline is compared by name, not by id.
            var model = SelectedResourceModel;
            RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != model.Key);
            // A fetch started just above may not have finished yet, so this flag reflects the
            // preset as it is at this moment.
            SetError(SelectedPreset == null, false);
        }

        public override ActionModel GetModel()
        {
            // With no camera chosen, SourceId is the empty Guid as a string; with no preset
            // chosen, Preset is null.
            return new ActionModel
            {
                Type = Type,
                Data = new PtzActionModel
                {
                    SourceId = SelectedResourceModel.Value.ToString(),
                    Preset = SelectedPreset?.PresetToken
                }
            };
        }

        public override void OnItemSelected()
        {
            // A null Key means no camera is chosen yet; the first camera by name is taken, or the
            // default pair when the list is empty.
            if (SelectedResourceModel.Key == null)
                SelectedResourceModel = ResourceModelList.FirstOrDefault();
            SetError(SelectedPreset == null, false);
        }

        public override void Reset()
        {
            // Dirtiness is captured before the base reset, and only a dirty item that has a saved
            // action is reloaded from it.
            var dirty = IsDirty;
            base.Reset();
            if (dirty && _action != null) LoadModel(_action);
        }

        public override void Dispose()
        {
            // Clearing the action keeps a later Reset from reloading it.
            _action = null;
            base.Dispose();
        }

        public override string SelectedData => SelectedResourceModel.Key;
    }
}

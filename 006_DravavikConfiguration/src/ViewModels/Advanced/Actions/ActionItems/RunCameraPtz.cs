/*
 * Edits a rule action that runs a PTZ preset tour on a camera. Choosing a camera starts an
 * asynchronous fetch of that camera's tours from the rules service. When the list arrives, a tour
 * is picked, change tracking is registered and any pending reset is finished. LoadModel,
 * OnItemSelected and Reset all go through that camera selection. GetModel writes the camera id and
 * the tour token back into an action model.
 */
using System.Threading;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Action = Dravavik.Configuration.Models.Action;
using ActionModel = Dravavik.Configuration.Models.Rules.ActionModel;
using PresetTourActionModel = Dravavik.Configuration.Models.Rules.PresetTourActionModel;
using PresetToursModel = Dravavik.Configuration.Models.Rules.PresetToursModel;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    public class RunCameraPtz : ActionItemBase
    {
        #region members

        private readonly IRulesService _rulesService;

        /// <summary>
        /// Set by Reset when it must switch the camera back. OnPtzListChanged clears it and calls
        /// base.Reset again once the restored camera's list has arrived.
        /// </summary>
        private bool _isResetting;
        private bool _isLoading;

        private KeyValuePair<string, Guid> _selectedResourceModel;
        private List<PresetToursModel> _ptzList;
        private PresetToursModel _selectedPtz;

        private Action _action;

        /// <summary>
        /// Decides whether a missing tour is flagged once a list arrives. It is true after
        /// LoadModel or OnItemSelected, and after Reset only when an action was loaded.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Replaced on each camera change so every fetch gets its own token; the previous one is
        /// cancelled first.
        /// </summary>
        private CancellationTokenSource _cts = new();

        #endregion
        #region constructors

        public RunCameraPtz(IRulesService rulesService, IResourceService resourceService)
        {
            Type = "PresetTourAction";
            Text = "Run Camera PTZ Tour";

            _rulesService = rulesService;
            // Only cameras that allow PTZ mode are offered, as name/id pairs sorted by name. With
            // none, the item is disabled.
            ResourceModelList = resourceService.ResourceStreamModels.Where(v => v.ResourceType == ResourceType.Camera && v.AllowPTZMode)
                .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
                .OrderBy(v => v.Key).ToList();

            IsEnabled = ResourceModelList.Any();
        }

        #endregion
        #region public properties

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public List<KeyValuePair<string, Guid>> ResourceModelList { get; }

        public KeyValuePair<string, Guid> SelectedResourceModel
        {
            get => _selectedResourceModel;
            set => SetProperty(ref _selectedResourceModel, value, OnSelectedResourceModelChanged);
        }

        public List<PresetToursModel> PtzList
        {
            get => _ptzList;
            set => SetProperty(ref _ptzList, value, () =>
            {
                if (IsEnabled) OnPtzListChanged();
            });
        }

        public PresetToursModel SelectedPtz
        {
            get => _selectedPtz;
            set => SetProperty(ref _selectedPtz, value);
        }

        #endregion
        #region private methods

        private async void OnSelectedResourceModelChanged()
        {
            try
            {
                // Cancels the token given to the previous GetPtz call before starting another, so
                // a quick second camera change lets the earlier request be cancelled.
                await _cts.CancelAsync();
                _cts = new CancellationTokenSource();

                SelectedPtz = null;
                SetError(true, false);

                if (_rulesService == null) return;

                IsLoading = true;
                var ptzList = await _rulesService.GetPtz(SelectedResourceModel.Value.ToString(), _cts.Token);
                PtzList = ptzList;
                IsLoading = false;
            }
            catch (Exception)
            {
                return;
            }
        }

        private void OnPtzListChanged()
        {
            ShowProgressSpinner();
            // For a loaded action, the tour whose token equals the stored TourToken is chosen, so
            // a tour missing from the list leaves nothing selected. For a new action, the first
            // tour is taken.
            SelectedPtz = _action != null
                ? PtzList?.FirstOrDefault(v => v.Token == _action.Data?.TourToken?.ToString())
                : PtzList?.FirstOrDefault();

            var selected = SelectedPtz;
            // Dirty tracking compares by reference against the tour chosen here, so each new list
            // resets the baseline.
            RegisterProp(nameof(SelectedPtz), () => SelectedPtz != selected);

            if (_isResetting)
            {
                _isResetting = false;
                base.Reset();
            }

            // An unselected tour counts as an error only while the item is active.
            SetError(SelectedPtz == null && _isActive, false);
        }

        #endregion
        #region public methods

        public override void LoadModel(Action action)
        {
            ClearRegistries();

            _action = action;
            _isActive = true;

            SelectedResourceModel = _action == null
                ? ResourceModelList.FirstOrDefault()
                : ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.SourceId);

            SetError(SelectedPtz == null, false);

            RegisterChanges();
        }

        public override ActionModel GetModel()
        {
            // With no camera selected, the default pair writes Guid.Empty as SourceId; with no
            // tour, TourToken is null.
            return new ActionModel
            {
                Type = Type,
                Data = new PresetTourActionModel
                {
                    SourceId = SelectedResourceModel.Value.ToString(),
                    TourToken = SelectedPtz?.Token
                }
            };
        }

        private void RegisterChanges()
        {
            var model = SelectedResourceModel;
            // Compared by the camera name captured at load time, not by id.
            RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != model.Key);
        }

        public override void Reset()
        {
            _isResetting = false;
            _isActive = _action != null;
            if (IsDirty && _action != null)
            {
                var resource = ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.SourceId);
                // A different camera has to be restored through SelectedResourceModel, which
                // fetches its list again. The same camera only needs its stored tour picked again
                // from the current list.
                if (resource.Value != SelectedResourceModel.Value)
                {
                    _isResetting = true;
                    SelectedResourceModel = resource;
                }
                else
                    SelectedPtz = PtzList?.FirstOrDefault(v => v.Token == _action.Data?.TourToken?.ToString());
            }

            base.Reset();
        }

        public override void OnItemSelected()
        {
            _isActive = true;
            SetError(SelectedPtz == null, false);
            SelectedResourceModel = _action == null
                ? ResourceModelList.FirstOrDefault()
                : ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.SourceId);
            base.OnItemSelected();
        }

        public override void Dispose()
        {
            _action = null;
            base.Dispose();
        }

        public override string SelectedData => SelectedResourceModel.Key;

        #endregion
    }
}

/*
 * Edits a rule action that runs a tour of views. The user picks one tour resource and one monitor,
 * and GetModel writes both into a TourActionModel. Priority and targets are not edited here.
 * LoadModel keeps them from the loaded action so GetModel writes them back unchanged, and Reset
 * restores them. Change tracking compares the current selections with those chosen at load.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Models;
using Action = Dravavik.Configuration.Models.Action;
using ActionModel = Dravavik.Configuration.Models.Rules.ActionModel;
using TourActionModel = Dravavik.Configuration.Models.Rules.TourActionModel;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems
{
    public class RunTourOfViews : ActionItemBase
    {
        private KeyValuePair<string, Guid> _selectedResourceModel;
        private Item _selectedMonitorId;

        private Action _action;

        /// <summary>
        /// Kept only to carry the loaded action's values through; for a new action they are 0 and
        /// null.
        /// </summary>
        private int _priority;
        private List<Targets> _targets;

        public RunTourOfViews(IResourceService resourceService, List<Item> monitorIdList)
        {
            Type = "TourAction";
            Text = "Run Tour Of Views";

            ResourceModelList = resourceService.ResourceStreamModels.Where(v => v.ResourceType == ResourceType.Tour)
                .Select(v => new KeyValuePair<string, Guid>(v.Name, v.Id))
                .OrderBy(v => v.Key).ToList();

            IsEnabled = ResourceModelList.Any();

            MonitorIdList = monitorIdList;

            // Preselects the first tour and the first monitor; either is the default value when
            // its list is empty.
            SelectedResourceModel = ResourceModelList.FirstOrDefault();
            SelectedMonitorId = MonitorIdList.FirstOrDefault();
        }

        public List<KeyValuePair<string, Guid>> ResourceModelList { get; set; }

        public KeyValuePair<string, Guid> SelectedResourceModel
        {
            get => _selectedResourceModel;
            set => SetProperty(ref _selectedResourceModel, value);
        }

        public List<Item> MonitorIdList { get; set; }

        public Item SelectedMonitorId
        {
            get => _selectedMonitorId;
            set => SetProperty(ref _selectedMonitorId, value);
        }

        public override void LoadModel(Action action)
        {
            ClearRegistries();

            _action = action;
            _priority = action?.Data.Priotiry ?? default;
            _targets = action?.Data.Targets;

            SelectedResourceModel = _action == null
                ? ResourceModelList.FirstOrDefault()
                : ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.SourceId);

            // A stored monitor id that matches no entry falls back to the first monitor.
            SelectedMonitorId = _action != null
                ? ((MonitorIdList.FirstOrDefault(v => v.Value == _action.Data?.MonitorId) ??
                    MonitorIdList.FirstOrDefault()) ?? null)
                : MonitorIdList.FirstOrDefault();

            RegisterChanges();
        }

        public override ActionModel GetModel()
        {
            // A missing monitor writes the default id, and the tile number is always written as 0.
            return new ActionModel
            {
                Type = Type,
                Data = new TourActionModel
                {
                    SourceId = SelectedResourceModel.Value.ToString(),
                    MonitorId = SelectedMonitorId?.Value ?? default,
                    Priotiry = _priority,
                    Targets = _targets,
                    TileNumber = 0
                }
            };
        }

        private void RegisterChanges()
        {
            var model = SelectedResourceModel;
            // The tour is compared by name, the monitor by reference to the item selected at load.
            RegisterProp(nameof(SelectedResourceModel), () => SelectedResourceModel.Key != model.Key);

            var monitorId = SelectedMonitorId;
            RegisterProp(nameof(SelectedMonitorId), () => SelectedMonitorId != monitorId);
        }

        public override string SelectedData => SelectedResourceModel.Key;

        public override void OnItemSelected()
        {
            // Selecting the item always starts from the first tour and monitor, whatever action
            // was loaded.
            SelectedResourceModel = ResourceModelList.FirstOrDefault();
            SelectedMonitorId = MonitorIdList.FirstOrDefault();
            base.OnItemSelected();
        }

        public override void Reset()
        {
            // Only a dirty item that was loaded from an action is restored; otherwise only
            // base.Reset runs.
            if (IsDirty && _action != null)
            {
                _priority = _action.Data.Priotiry;
                _targets = _action.Data.Targets;

                var resource = ResourceModelList.FirstOrDefault(v => v.Value == _action.Data.SourceId);
                if (resource.Value != SelectedResourceModel.Value)
                    SelectedResourceModel = resource;
                // Unlike LoadModel, there is no fallback here: an unmatched monitor id leaves no
                // monitor selected.
                SelectedMonitorId = MonitorIdList.FirstOrDefault(v => v.Value == _action.Data?.MonitorId);
            }

            base.Reset();
        }

        public override void Dispose()
        {
            _action = null;
            base.Dispose();
        }
    }
}

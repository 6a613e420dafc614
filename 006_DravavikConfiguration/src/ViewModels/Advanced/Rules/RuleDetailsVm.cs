using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    /// <summary>
    /// Details pane of the rules section: the selected rule's name, description and enabled state, saved back
    /// through IRulesService (a new rule is added, an existing one updated). With several rules selected only
    /// the enabled state is edited, and it is saved to each of them.
    /// </summary>
    public class RuleDetailsVm : ChangeNotifier
    {
        private readonly IRulesService _rulesService;
        private RuleItemVm[] _selection = [];
        private bool _areMultipleSelected;
        private string _description;
        private bool _enabled;
        private string _name;

        public RuleDetailsVm(IRulesService rulesService, IScheduleService scheduleService, IEventService eventService,
            IResourceService resourceService, IGenericService genericService, IAuthZService authZService,
            IDialogService dialogService)
        {
            _rulesService = rulesService;
            TrackErrors = true;
        }

        public bool AreMultipleSelected
        {
            get => _areMultipleSelected;
            private set => SetProperty(ref _areMultipleSelected, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                SetError(!AreMultipleSelected && string.IsNullOrWhiteSpace(_name));
            }
        }

        /// <summary>
        /// Shows the given rules; null or none clears the pane.
        /// </summary>
        public void LoadModel(params RuleItemVm[] selectedRuleVms)
        {
            ClearRegistries();
            _selection = selectedRuleVms?.Where(v => v?.Model != null).ToArray() ?? [];
            AreMultipleSelected = _selection.Length > 1;
            RuleModel model = _selection.FirstOrDefault()?.Model;
            Name = AreMultipleSelected ? null : model?.Name;
            Description = AreMultipleSelected ? null : model?.Description;
            Enabled = _selection.Any() && _selection.All(v => v.Model.Enabled);

            var name = Name;
            var description = Description;
            var enabled = Enabled;
            RegisterProp(nameof(Name), () => Name != name);
            RegisterProp(nameof(Description), () => Description != description);
            RegisterProp(nameof(Enabled), () => Enabled != enabled);
        }

        public void Reset()
        {
            LoadModel(_selection);
            ResetChangeStatus();
        }

        public async Task<bool> Save()
        {
            if (HasError)
            {
                return false;
            }

            var saved = true;

            foreach (RuleItemVm item in _selection)
            {
                RuleModel model = item.Model;
                BaseRulePayloadModel payload = GetPayload(model);

                if (model.Id == Guid.Empty)
                {
                    RuleResponse response = await _rulesService.AddRules(payload);
                    saved &= Guid.TryParse(response?.Id, out Guid id);
                    model.Id = item.Id = id;
                }
                else
                {
                    saved &= await _rulesService.UpdateRules(payload);
                }

                if (saved)
                {
                    model.Name = payload.Name;
                    model.Description = payload.Description;
                    model.Enabled = payload.Enabled;
                    item.Name = payload.Name;
                }
            }

            return saved;
        }

        public void Unload()
        {
            LoadModel(null);
            ResetChangeStatus();
        }

        private BaseRulePayloadModel GetPayload(RuleModel model)
        {
            return new BaseRulePayloadModel
            {
                Id = model.Id,
                Name = AreMultipleSelected ? model.Name : Name,
                Description = AreMultipleSelected ? model.Description : Description,
                Enabled = Enabled,
                Condition = model.Condition,
                SuspensionInterval = model.SuspensionInterval,
                OnActions = GetActions(model.OnActions),
                OffActions = GetActions(model.OffActions)
            };
        }

        private static List<ActionModel> GetActions(List<Dravavik.Configuration.Models.Action> actions) =>
            actions?.Select(v => new ActionModel { Type = v.Type, Data = v.Data }).ToList() ?? [];
    }
}

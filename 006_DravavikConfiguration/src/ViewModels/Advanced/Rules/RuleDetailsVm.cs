using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Configuration.ViewModels.Advanced.Alarms;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    /// <summary>
    /// Details pane of the rules section: the selected rule's name, description, enabled state, its condition
    /// (an event and the resources that raise it, built as the alarms page builds it) and its start and end
    /// actions, saved back through IRulesService (a new rule is added, an existing one updated). A condition the
    /// user did not touch is sent back as loaded. With several rules selected only the enabled state is edited,
    /// and it is saved to each of them.
    /// </summary>
    public class RuleDetailsVm : ChangeNotifier
    {
        private readonly IRulesService _rulesService;
        private readonly IEventService _eventService;
        private readonly IResourceService _resourceService;
        private readonly IGenericService _genericService;
        private readonly IDialogService _dialogService;
        private readonly CompositeDisposable _disposables = new();
        private List<ResourceVm> _resourceVmList;
        private List<IEventItem> _eventList;
        private IEventItem _selectedEvent;
        private bool _isAnyResource;
        private OnOffActionVm _onOffActionVm;
        private Func<bool> _conditionChanged = () => false;
        private bool _actionAddedOrRemoved;
        private DelegateCommand<ActionManagerVm> _deleteActionCommand;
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
            _eventService = eventService;
            _resourceService = resourceService;
            _genericService = genericService;
            _dialogService = dialogService;
            TrackErrors = true;
            AlarmResourceVm = new AlarmResourceVm();
            AlarmResourceVm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(AlarmResourceVm.SelectedResources)) ReportError(); };
            if (eventService != null)
            {
                _disposables.Add(eventService.ResourceStream.Subscribe(v => _resourceVmList = v));
                LoadEvents();
            }
        }

        /// <summary>
        /// The resources that raise the chosen event; the checked ones go into the condition.
        /// </summary>
        public AlarmResourceVm AlarmResourceVm { get; }

        public List<IEventItem> EventList
        {
            get => _eventList;
            private set => SetProperty(ref _eventList, value);
        }

        public IEventItem SelectedEvent
        {
            get => _selectedEvent;
            set => SetProperty(ref _selectedEvent, value, ReportError);
        }

        /// <summary>
        /// The event from any resource of its type instead of the checked ones.
        /// </summary>
        public bool IsAnyResource
        {
            get => _isAnyResource;
            set => SetProperty(ref _isAnyResource, value);
        }

        /// <summary>
        /// Choosing an event reloads the resources that can raise it, as on the alarms page.
        /// </summary>
        public DelegateCommand<ConfigEventVm> SelectEventCommand => field ??= new DelegateCommand<ConfigEventVm>(v =>
        {
            SelectedEvent = v;
            if (v != null)
                AlarmResourceVm.LoadResources(DravavikEventHelper.GetResourceList(_eventService, _resourceVmList, v));
        });

        /// <summary>
        /// Opens the rule's start and end actions for editing (each action's editor is built then).
        /// </summary>
        public DelegateCommand EditActionsCommand => field ??= new DelegateCommand(() =>
        {
            var model = _selection.FirstOrDefault()?.Model;
            OnOffActionVm = new OnOffActionVm
            {
                AddActionCommand = new DelegateCommand<string>(ExecuteAddActionCommand),
                ActionOn = model?.OnActions?.Select(v => NewAction(nameof(EventActionType.On), v)).ToList() ?? [],
                ActionOff = model?.OffActions?.Select(v => NewAction(nameof(EventActionType.Off), v)).ToList() ?? []
            };
            OnOffActionVm.ActionOn.Concat(OnOffActionVm.ActionOff).ToList().ForEach(v => RegisterObject(v));
        }, () => _selection.Length == 1);

        /// <summary>
        /// The start and end actions being edited ("+" adds one of either kind); null until EditActionsCommand,
        /// and the rule's actions are then sent back as loaded.
        /// </summary>
        public OnOffActionVm OnOffActionVm
        {
            get => _onOffActionVm;
            set => SetProperty(ref _onOffActionVm, value);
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
                ReportError();
            }
        }

        /// <summary>
        /// Reported again when the event, the resources or the actions change too, so the page re-reads it (a
        /// new rule starts there in error); the actions' own errors count as well.
        /// </summary>
        private void ReportError() => SetError(ValidateLocaleErrorSource(), true);

        /// <summary>
        /// The rule's own error (a blank name), kept when an action's error changes.
        /// </summary>
        protected override bool ValidateLocaleErrorSource() => !AreMultipleSelected && string.IsNullOrWhiteSpace(_name);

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
            OnOffActionVm = null;
            _actionAddedOrRemoved = false;
            EditActionsCommand.RaiseCanExecuteChanged();
            if (!AreMultipleSelected)
                LoadCondition(model);
            RegisterProp(nameof(OnOffActionVm), () => _actionAddedOrRemoved);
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
                    model.Condition = payload.Condition;
                    model.OnActions = payload.OnActions.Select(v => v.CloneToType<Dravavik.Configuration.Models.Action>()).ToList();
                    model.OffActions = payload.OffActions.Select(v => v.CloneToType<Dravavik.Configuration.Models.Action>()).ToList();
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

        public override void Dispose()
        {
            _disposables.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Shows the rule's event and resources (the resources of its first event condition, checked where the
        /// condition names them), and tracks them for changes.
        /// </summary>
        private void LoadCondition(RuleModel model)
        {
            var events = GetEventConditions(model?.Condition).Where(v => v.SourceType != SourceType.Schedule).ToList();
            var first = events.FirstOrDefault();
            SelectedEvent = first == null ? null : FlatEvents(EventList).FirstOrDefault(v =>
                v.EventType == DravavikEventHelper.TransformEventOnSourceType(first.EventType, first.SourceType));
            IsAnyResource = first != null && events.All(v => v.SourceId == null);
            if (SelectedEvent != null)
                AlarmResourceVm.LoadResources(DravavikEventHelper.GetResourceList(_eventService, _resourceVmList, SelectedEvent, false), events);

            var selectedEvent = SelectedEvent;
            var isAnyResource = IsAnyResource;
            var resources = AlarmResourceVm.SelectedResources;
            _conditionChanged = () => SelectedEvent != selectedEvent || IsAnyResource != isAnyResource || AlarmResourceVm.SelectedResources != resources;
            RegisterProp(nameof(SelectedEvent), _conditionChanged);
            RegisterProp(nameof(IsAnyResource), _conditionChanged);
            RegisterObject(AlarmResourceVm);
        }

        /// <summary>
        /// "On" makes a start action, anything else an end action; a saved action is loaded into it.
        /// </summary>
        private ActionManagerVm NewAction(string eventActionType, Dravavik.Configuration.Models.Action model = null)
        {
            var action = ActionManagerVm.Create(eventActionType, _rulesService, _genericService, _resourceService, _dialogService);
            if (model != null)
                action.LoadModel(model);
            action.DeleteCommand = DeleteActionCommand;
            return action;
        }

        private void ExecuteAddActionCommand(string eventActionType)
        {
            var action = NewAction(eventActionType);
            RegisterObject(action);
            ReportError();
            OnOffActionVm.Add(action);
            _actionAddedOrRemoved = true;
            RaisePropertyChanged(nameof(OnOffActionVm));
        }

        private DelegateCommand<ActionManagerVm> DeleteActionCommand => _deleteActionCommand ??= new DelegateCommand<ActionManagerVm>(v =>
        {
            RegisterObject(v, true);
            ReportError();
            OnOffActionVm.Remove(v);
            _actionAddedOrRemoved = true;
            RaisePropertyChanged(nameof(OnOffActionVm));
        });

        private async void LoadEvents()
        {
            try
            {
                EventList = await _eventService.GetEventsAsync(false, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The chosen event's conditions on the checked resources (on any resource, the first offered one, with
        /// no source id), built by the alarms page's AlarmDetailVm.GetResourceConditions; several are joined by Or.
        /// </summary>
        private RuleCondition GetCondition()
        {
            var resources = IsAnyResource
                ? AlarmResourceVm.ResourceList.Take(1).ToList()
                : AlarmResourceVm.SelectedResources?.ToList();
            var conditions = AlarmDetailVm.GetResourceConditions(resources, IsAnyResource);
            return new RuleCondition
            {
                Operator = Operator.And,
                Scope = Scope.CompoundLogic,
                Conditions = conditions.Count > 1
                    ? [new RuleCondition { Operator = Operator.Or, Scope = Scope.CompoundLogic, Conditions = conditions }]
                    : conditions
            };
        }

        /// <summary>
        /// The event conditions of a saved rule (the nodes naming an event type), as the alarms page reads them.
        /// </summary>
        private static IEnumerable<EventCondition> GetEventConditions(RuleCondition condition) =>
            condition?.Conditions?.SelectMany(v => v.Conditions?.Any(c => c.MemberName == "EventType") == true
                ? [new EventCondition
                {
                    SourceType = Enum.TryParse(Member(v, "SourceType"), true, out SourceType sourceType) ? sourceType : SourceType.Unknown,
                    EventType = Enum.TryParse(Member(v, "EventType"), true, out EventType eventType) ? eventType : EventType.Unknown,
                    EventState = Enum.TryParse(Member(v, "EventState"), true, out EventState eventState) ? eventState : default,
                    SourceId = Member(v, "SourceId")
                }]
                : GetEventConditions(v)) ?? [];

        private static string Member(RuleCondition condition, string memberName) =>
            condition.Conditions.FirstOrDefault(v => v.MemberName == memberName)?.TargetValue;

        private static IEnumerable<IEventItem> FlatEvents(IEnumerable<IEventItem> events) =>
            events?.SelectMany(v => v is ConfigEventGroupVm group ? FlatEvents(group.EventList) : [v]) ?? [];

        private BaseRulePayloadModel GetPayload(RuleModel model)
        {
            return new BaseRulePayloadModel
            {
                Id = model.Id,
                Name = AreMultipleSelected ? model.Name : Name,
                Description = AreMultipleSelected ? model.Description : Description,
                Enabled = Enabled,
                Condition = !AreMultipleSelected && _conditionChanged() ? GetCondition() : model.Condition,
                SuspensionInterval = model.SuspensionInterval,
                OnActions = OnOffActionVm == null ? GetActions(model.OnActions) : GetActions(OnOffActionVm.ActionOn),
                OffActions = OnOffActionVm == null ? GetActions(model.OffActions) : GetActions(OnOffActionVm.ActionOff)
            };
        }

        private static List<ActionModel> GetActions(List<ActionManagerVm> actions) =>
            actions.Select(v => v.GetModel()).Where(v => v != null).ToList();

        private static List<ActionModel> GetActions(List<Dravavik.Configuration.Models.Action> actions) =>
            actions?.Select(v => new ActionModel { Type = v.Type, Data = v.Data }).ToList() ?? [];
    }
}

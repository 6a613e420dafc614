/*
 * Edits one alarm rule, or the enabled state of several alarms, and turns the edits into the rule
 * payload that is sent to the rules service. InitModel loads procedures, users, roles and
 * schedules, and LoadModels loads the event tree and flattens it into _eventFlatList and
 * _groupItems. LoadModel then routes to HandleSingleSelection or HandleMultiSelection.
 * HandleSingleSelection walks the stored condition tree into _ruleEventList and _partnerDetails,
 * fills the bindable properties and takes a change-tracking snapshot through RegisterProps.
 * GetModel and GetRuleConditions rebuild the condition tree, schedule group first, from the
 * current properties, and Save sends either a new alarm or a bulk enable/disable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.Services;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Configuration.ViewModels.Resources.Schedules;
using Dravavik.Common.Extensions;
using RuleCondition = Dravavik.Common.Models.Alarms.RuleCondition;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    public partial class AlarmDetailVm : ChangeNotifier
    {
        /// <summary>
        /// Prefix for access-control partner condition member names; GetMemberName joins it to a
        /// field with a dot, and LoadRuleCondition recognises partner leaves by searching for this
        /// text.
        /// </summary>
        private const string AccessControlTypeEvent = "AccessControlTypeEvent";
        /// <summary>
        /// Id carried in the Data of the default alarm action that GetUpdatedActionModel and
        /// GetOnActionModels add to every action list.
        /// </summary>
        private const string AlarmActionId = "00000000-0000-0000-0000-000000000001";
        /// <summary>
        /// Actions of this type are dropped by LoadAction, so they never appear in the editor, and
        /// are added back on each save by GetUpdatedActionModel.
        /// </summary>
        private const string AlarmActionType = "AlarmAction";
        /// <summary>
        /// Written unchanged as SuspensionInterval on every payload built here, both by GetModel
        /// and by the bulk GetModel overload.
        /// </summary>
        private const string DefaultSuspension = "PT5S";
        /// <summary>
        /// These member names are written into condition leaves by the condition builders and read
        /// back by the switch in LoadRuleCondition, so both sides must use the same strings for a
        /// saved rule to reload.
        /// </summary>
        private const string EventStateMember = "EventState";
        private const string EventTypeMember = "EventType";
        /// <summary>
        /// Member name of the XPath leaf that matches text in an external event's extra data.
        /// </summary>
        private const string ExtraDataXml = "ExtraDataXml";
        /// <summary>
        /// Action type of the live view action that the bulk import adds when related resources are
        /// given.
        /// </summary>
        private const string LiveViewActionType = "LiveViewAction";
        private const string LPRTypeEvent = "LPRTypeEvent";
        /// <summary>
        /// Stored member name for the message field; GetConditionOn shows it as "Message" and
        /// GetMemberName maps "Message" back to it.
        /// </summary>
        private const string MessageXml = "MessageXml";
        private const string SourceId = "SourceId";
        private const string SourceTypeMember = "SourceType";

        private DelegateCommand<bool?> _eventModeChangedCommand;
        private readonly IEventService _eventService;
        private readonly IGenericService _genericService;
        private readonly DialogVm _infoDialog;
        /// <summary>
        /// Partner condition leaves found by LoadRuleCondition. After a load,
        /// _partnerConfig.Conditions points at this same list, so clearing either one empties both.
        /// </summary>
        private readonly List<RuleCondition> _partnerDetails;
        private readonly IProcedureService _procedureService;
        /// <summary>
        /// One EventCondition for each condition group of the loaded rule, filled by
        /// LoadRuleCondition and cleared at the start of HandleSingleSelection.
        /// </summary>
        private readonly List<EventCondition> _ruleEventList;
        /// <summary>
        /// Written only by LoadActionModels and exposed through RulePayloadModel; GetModel builds a
        /// new payload and does not read it.
        /// </summary>
        private readonly RulePayloadModel _rulePayloadModel;
        private readonly IRulesService _rulesService;
        private readonly DialogVm _scheduleDialog;
        private readonly IResourceService _resourceService;
        private readonly IScheduleService _scheduleService;
        private readonly IUserManagementService _userManagementService;
        private ObservableCollection<AccessRuleConditionVm> _accessRuleConditions;
        private string _actions;
        private ICommand _actionsCommand;
        private DelegateCommand _addNewScheduleCommand;
        /// <summary>
        /// The alarm being edited in single selection. Save writes the Id the service returns into
        /// it.
        /// </summary>
        private AlarmItemVm _alarmItemVm;
        /// <summary>
        /// The alarms being edited in multi selection; LoadModel sets it to null for a single
        /// selection.
        /// </summary>
        private AlarmItemVm[] _alarmItemVms;
        /// <summary>
        /// The stored alarm model shown in single selection; Save copies a newly assigned Id into
        /// it.
        /// </summary>
        private AlarmSearchModel _alarmSearchModel;
        private bool _allowClosing;
        private bool _areMultipleSelected;
        private DelegateCommand _cancelCommand;
        private ICommand _dialogOkCommand;
        private CompositeDisposable _disposables;
        private bool _escalateAlarm;
        private int _escHour;
        private int _escMinute;
        private int _escSec;
        private string _event;
        private List<RuleCondition> _eventConditionList;
        /// <summary>
        /// Leaf events built by FlatEventList from the enabled event tree. HandleSingleSelection,
        /// IsAllEvent and GetRuleConditions search it, and Dispose clears it.
        /// </summary>
        private List<IEventItem> _eventFlatList;
        /// <summary>
        /// Every group visited while flattening. It is used to map a multi-event rule back to its
        /// group and to expand AllGroupEvents into the group's events.
        /// </summary>
        private List<IEventItem> _groupItems;
        private List<IEventItem> _eventList;
        private bool _expiration;
        private List<ExternalPartner> _externalPartnerList;
        private int _hour;
        private bool _isAllEvent;
        private bool _isAllEventsSelected;
        private bool _isAllResourcesSelected;
        private bool _isAnyResource;
        private bool _isAnyResourceEnabled;
        private bool _isIsEnterpriseLicenseApplied;
        private readonly IDialogService _dialogService;
        private bool _isLpr;
        private bool _isMultiEnable;
        private bool _isPartnerAlarm;
        /// <summary>
        /// The schedule selected before the last change, so that cancelling the new-schedule dialog
        /// can restore it.
        /// </summary>
        private ItemVm _lastSelectedSchedule;
        private List<RuleCondition> _lprConfigList;
        private DelegateCommand _lprConfigurationCommand;
        private int _minute;
        private List<ResourceModel> _monitorList;
        private string _name;
        private List<ActionManagerVm> _offActionManagerCollection;
        private List<ActionManagerVm> _onActionManagerCollection;
        private OnOffActionVm _onOffActionVm;
        private ICommand _onSelectedChanged;
        /// <summary>
        /// The partner filter group (operator plus prefixed leaves). LoadRuleCondition or
        /// LoadAccessControlState builds it; GetAccessControlVm and OnIsPartnerAlarmChanged read it
        /// without a null check, so it must be set before either runs.
        /// </summary>
        private RuleCondition _partnerConfig;
        private RuleEventGroupModel _partnerResourceGroup;
        private RuleEventModel _partnerResourceItem;
        private List<RuleEventGroupModel> _partnerResourceList;
        private int _priority;
        private List<ItemVm> _procedureList;
        private string _resources;
        private List<ResourceVm> _resourceVmList;
        private ObservableCollection<ItemVm> _schedule;
        private ScheduleVm _scheduleConfigDialogVm;
        private List<Schedule> _scheduleList;
        private int _sec;
        private IEventItem _selectedEvent;
        private ItemVm _selectedSchedule;
        private DelegateCommand<ConfigEventVm> _selectEventCommand;
        private SelectableVm<UserAccount> _users;
        private List<VaxPartnerUser> _vaxPartnerUsers;
        private bool _videoStartupMode;
        private int _videoStartupTime;

        /// <summary>
        /// Rows shown for the partner filter. For partner alarms, ValidateError requires at least
        /// one row.
        /// </summary>
        public ObservableCollection<AccessRuleConditionVm> AccessRuleConditions
        {
            get => _accessRuleConditions;
            set => SetProperty(ref _accessRuleConditions, value);
        }

        /// <summary>
        /// Assigned by the owner of this view model. ActionsCommand forwards to it, and
        /// IsAnyResource and OnSelectedChange refresh its can-execute state.
        /// </summary>
        public DelegateCommand ActionConfigCommand { get; internal set; }
        public string Actions
        {
            get => _actions;
            set => SetProperty(ref _actions, value);
        }


        /// <summary>
        /// Created on first use and forwards to ActionConfigCommand when that has been assigned.
        /// </summary>
        public ICommand ActionsCommand =>
            _actionsCommand ??= new DelegateCommand(ExecuteActionsCommand);


        /// <summary>
        /// Can-execute is re-evaluated whenever the schedule dialog's IsDirty or HasError changes,
        /// so saving is offered only for an edited schedule without errors.
        /// </summary>
        public DelegateCommand AddNewScheduleCommand
        {
            get
            {
                return _addNewScheduleCommand ??= new DelegateCommand(ExecuteAddNewScheduleCommand,
                        CanExecuteAddNewSchedule)
                    .ObservesProperty(() => ScheduleConfigDialogVm.IsDirty)
                    .ObservesProperty(() => ScheduleConfigDialogVm.HasError);
            }
        }

        public AlarmProcedureVm AlarmProcedureVm { get; set; }

        public AlarmRelatedResourceVm AlarmRelatedResourceVm { get; set; }
        public AlarmResourceVm AlarmResourceVm { get; set; }
        public AlarmRoleVm AlarmRoleVm { get; set; }
        public AlarmUserVm AlarmUserVm { get; set; }
        public List<string> AllEvents { get; set; }
        public bool AllowClosingwoHandling
        {
            get => _allowClosing;
            set => SetProperty(ref _allowClosing, value);
        }

        public List<string> AllResources { get; set; }

        public bool AreMultipleSelected
        {
            get => _areMultipleSelected;
            set => SetProperty(ref _areMultipleSelected, value);
        }

        public ICommand CancelCommand { get; internal set; }

        public ICommand CancelDialogCommand => 
            _cancelCommand ??= new DelegateCommand(ExecuteCancelCommand);


        public ICommand DialogOKCommand =>
            _dialogOkCommand ??= new DelegateCommand(ExecuteDialogOkCommand);


        /// <summary>
        /// Like the other time and flag setters below, this reruns ValidateError on change, so the
        /// error state follows the 45 second escalation and 90 second expiration limits.
        /// </summary>
        public bool EscalateAlarm
        {
            get => _escalateAlarm;
            set => SetProperty(ref _escalateAlarm, value, ValidateError);
        }

        public int EscHour
        {
            get => _escHour;
            set => SetProperty(ref _escHour, value, ValidateError);
        }

        public int EscMinute
        {
            get => _escMinute;
            set => SetProperty(ref _escMinute, value, ValidateError);
        }

        public int EscSec
        {
            get => _escSec;
            set => SetProperty(ref _escSec, value, ValidateError);
        }

        public string Event
        {
            get => _event;
            set => SetProperty(ref _event, value);
        }

        public List<RuleCondition> EventConditionList
        {
            get => _eventConditionList;
            set => SetProperty(ref _eventConditionList, value);
        }

        public List<IEventItem> EventList
        {
            get => _eventList;
            set => SetProperty(ref _eventList, value);
        }

        public DelegateCommand<bool?> EventModeChangedCommand =>
            _eventModeChangedCommand ??= new DelegateCommand<bool?>(ExecuteEventModeChanged);

        public bool Expiration
        {
            get => _expiration;
            set => SetProperty(ref _expiration, value, ValidateError);
        }

        public int Hour
        {
            get => _hour;
            set => SetProperty(ref _hour, value, ValidateError);
        }

        public Guid Id { get; set; }

        /// <summary>
        /// For a non-partner alarm, the callback selects the AnyEvent item from the flat list and
        /// reloads the offered resources for it. The callback does not read the new value, so the
        /// same happens whichever way the flag moves; validation is then rerun.
        /// </summary>
        public bool IsAllEvent
        {
            get => _isAllEvent;
            set => SetProperty(ref _isAllEvent, value,
                () =>
                {
                    if (!IsPartnerAlarm)
                    {
                        SelectedEvent = _eventFlatList?.FirstOrDefault(v => v.EventType == EventType.AnyEvent);

                        if (SelectedEvent != null)
                        {
                            // The last argument is true here and false in HandleSingleSelection,
                            // and ExecuteSelectedEventCommand leaves it out; what it changes is
                            // decided by DravavikEventHelper.
                            List<ResourceItem> resources =
                                DravavikEventHelper.GetResourceList(_eventService, ResourceVmList, SelectedEvent, true);

                            AlarmResourceVm.LoadResources(resources);
                        }
                    }

                    ValidateError();
                });
        }

        public bool IsAllEventsSelected
        {
            get => _isAllEventsSelected;
            set => SetProperty(ref _isAllEventsSelected, value);
        }

        public bool IsAllResourcesSelected
        {
            get => _isAllResourcesSelected;
            set => SetProperty(ref _isAllResourcesSelected, value);
        }
        
        /// <summary>
        /// CanExecuteConfigAction reads this flag, so the action command's can-execute is refreshed
        /// after each assignment.
        /// </summary>
        public bool IsAnyResource
        {
            get => _isAnyResource;
            set
            {
                SetProperty(ref _isAnyResource, value, ValidateError);
                ActionConfigCommand?.RaiseCanExecuteChanged();
            }
        }

        public string HeaderTextKey
        {
            get => _headerTextKey;
            set => SetProperty(ref _headerTextKey, value);
        }

        public bool IsAnyResourceEnabled
        {
            get => _isAnyResourceEnabled;
            set => SetProperty(ref _isAnyResourceEnabled, value);
        }

        public bool IsEnterpriseLicenseApplied
        {
            get => _isIsEnterpriseLicenseApplied;
            set => SetProperty(ref _isIsEnterpriseLicenseApplied, value);
        }

        public bool IsLpr
        {
            get => _isLpr;
            set => SetProperty(ref _isLpr, value);
        }

        public bool IsMultiEnable
        {
            get => _isMultiEnable;
            set => SetProperty(ref _isMultiEnable, value);
        }

        public bool IsPartnerAlarm
        {
            get => _isPartnerAlarm;
            set => SetProperty(ref _isPartnerAlarm, value);
        }

        public ICommand LPRConfigCommand { get; internal set; }

        public List<RuleCondition> LPRConfigList
        {
            get => _lprConfigList;
            set => SetProperty(ref _lprConfigList, value);
        }

        /// <summary>
        /// Needs the enterprise license and a partner alarm with at least one offered resource.
        /// Only the license flag is observed, so the partner change handlers raise can-execute
        /// themselves.
        /// </summary>
        public DelegateCommand LPRConfigurationCommand =>
            _lprConfigurationCommand ??= new DelegateCommand(ExecuteLprConfigurationCommand,
                    () => IsEnterpriseLicenseApplied && CanExecuteConfigurationCommand())
                .ObservesProperty(() => IsEnterpriseLicenseApplied);

        /// <summary>
        /// True only for partner alarms whose resource list has at least one entry; null
        /// AlarmResourceVm or ResourceList count as false.
        /// </summary>
        private bool CanExecuteConfigurationCommand()
        {
            if (IsPartnerAlarm)
            {
                return AlarmResourceVm?.ResourceList.Any() is true;
            }

            return false;
        }

        public int Minute
        {
            get => _minute;
            set => SetProperty(ref _minute, value, ValidateError);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, ValidateError);
        }
        public List<ActionManagerVm> OffActionManagerCollection
        {
            get => _offActionManagerCollection;
            set => SetProperty(ref _offActionManagerCollection, value);
        }
        public List<ActionManagerVm> OnActionManagerCollection
        {
            get => _onActionManagerCollection;
            set => SetProperty(ref _onActionManagerCollection, value);
        }

        public OnOffActionVm OnOffActionVm
        {
            get => _onOffActionVm;
            set => SetProperty(ref _onOffActionVm, value);
        }
        /// <summary>
        /// Bound with the name of the child view model whose selection changed; OnSelectedChange
        /// acts specially on nameof(AlarmResourceVm).
        /// </summary>
        public ICommand OnSelectedChanged =>
            _onSelectedChanged ??= new DelegateCommand<string>(OnSelectedChange);

        /// <summary>
        /// The change callback updates the caption keys and resets PartnerResourceItem to the
        /// group's first item, so code that sets both must set the group first.
        /// </summary>
        public RuleEventGroupModel PartnerResourceGroup
        {
            get => _partnerResourceGroup;
            set => SetProperty(ref _partnerResourceGroup, value, PartnerResourceGroupChanged);
        }

        public RuleEventModel PartnerResourceItem
        {
            get => _partnerResourceItem;
            set => SetProperty(ref _partnerResourceItem, value, PartnerResourceItemChanged);
        }

        public List<RuleEventGroupModel> PartnerResourceList
        {
            get => _partnerResourceList;
            set => SetProperty(ref _partnerResourceList, value);
        }

        public int Priority
        {
            get => _priority;
            set => SetProperty(ref _priority, value);
        }

        public string Resources
        {
            get => _resources;
            set => SetProperty(ref _resources, value);
        }

        public List<ResourceVm> ResourceVmList
        {
            get => _resourceVmList;
            set => SetProperty(ref _resourceVmList, value);
        }

        /// <summary>
        /// Exposes the model whose action lists LoadActionModels updates.
        /// </summary>
        public RulePayloadModel RulePayloadModel => _rulePayloadModel;

        public ICommand SaveCommand { get; internal set; }

        public ScheduleVm ScheduleConfigDialogVm
        {
            get => _scheduleConfigDialogVm;
            set => SetProperty(ref _scheduleConfigDialogVm, value);
        }

        public List<Schedule> ScheduleList
        {
            get => _scheduleList;
            set => SetProperty(ref _scheduleList, value);
        }

        public ObservableCollection<ItemVm> Schedules
        {
            get => _schedule;
            set => SetProperty(ref _schedule, value);
        }

        public int Sec
        {
            get => _sec;
            set => SetProperty(ref _sec, value, ValidateError);
        }

        public string SelectedCardHolder { get; set; }

        public IEventItem SelectedEvent
        {
            get => _selectedEvent;
            set => SetProperty(ref _selectedEvent, value);
        }

        public List<AlarmItemVm> SelectedItems { get; private set; }

        /// <summary>
        /// The previous value is saved before every assignment, even an unchanged one. Picking the
        /// item whose Id is the empty Guid (the "New Schedule" entry from InitModel) loads a blank
        /// schedule into the dialog and shows it. With 3 schedules loaded, for example, it is named
        /// "Schedule4".
        /// </summary>
        public ItemVm SelectedSchedule
        {
            get => _selectedSchedule;
            set
            {
                _lastSelectedSchedule = _selectedSchedule;
                SetProperty(ref _selectedSchedule, value, () =>
                {
                    ValidateError();
                    if (_selectedSchedule?.Id == Guid.Empty.ToString())
                    {
                        _scheduleConfigDialogVm.LoadModel(new Schedule { Id = Guid.Empty.ToString(), Name = $"Schedule{ScheduleList.Count + 1}" });

                        _dialogService.ShowDialog(_scheduleDialog);

                    }

                });
            }
        }

        /// <summary>
        /// Sets the selected event and reloads the resources that event can use.
        /// </summary>
        public DelegateCommand<ConfigEventVm> SelectEventCommand =>
            _selectEventCommand ??= new DelegateCommand<ConfigEventVm>(ExecuteSelectedEventCommand);
        

        
        public SelectableVm<UserAccount> Users
        {
            get => _users;
            set => SetProperty(ref _users, value);
        }

        public bool VideoStartupMode
        {
            get => _videoStartupMode;
            set => SetProperty(ref _videoStartupMode, value);
        }

        public int VideoStartupTime
        {
            get => _videoStartupTime;
            set => SetProperty(ref _videoStartupTime, value);
        }


        /// <summary>
        /// Releases subscriptions, then the base, then resets change tracking on this model and its
        /// child models. The flat and group lists must be non-null here because Clear is called on
        /// them directly.
        /// </summary>
        public override void Dispose()
        {
            _disposables?.Dispose();

            base.Dispose();
            Reset();

            _eventFlatList.Clear();
            _groupItems.Clear();
        }

        public ConfigAccessControlVm GetAccessControlVm()
        {
            AdditionalSearchCriteria criteria = new AdditionalSearchCriteria
            {
                AdvancedFilter = new AdvancedFilter
                {
                    IsAnd = _partnerConfig.Operator.ToString() == "And",
                    Conditions = _partnerConfig.Conditions?.Select(v => new AdvancedFilterConditions
                    {
                        ConditionOn = GetConditionOn(v.MemberName.ToString()),
                        Operator = v.Operator,
                        Value = GetConditionValue(v.TargetValue.ToString(), v.Operator.ToString()),
                    }).ToArray() ?? null!
                }
            };

            // The LPR view model is chosen by the selected group's title; any other title, or no
            // group, gives the access-control view model with the known partner users.
            if (PartnerResourceGroup?.Title == "LPR")
            {
                LPRAccessControlVm models = new LPRAccessControlVm();
                models.LoadState(criteria);
                return models;
            }
            else
            {
                VaxAccessControlVm models = new VaxAccessControlVm { VaxPartnerUsers = _vaxPartnerUsers };
                models.LoadState(criteria);
                return models;
            }
        }

        /// <summary>
        /// Builds the save payload from the current properties. Times are stored as second counts,
        /// for example 1h 2m 3s as "3723". PartnerName is "All" for non-partner alarms, and
        /// VideoMode is LIVE when VideoStartupMode is on. An empty Id makes Save treat the payload
        /// as a new alarm.
        /// </summary>
        public RulePayloadModel GetModel()
        {
            return new RulePayloadModel
            {
                AlarmExtraData =
                [
                    new AlarmExtraData
                    {
                        AllowClosingwoHandling = AllowClosingwoHandling,
                        EscalateAlarm = EscalateAlarm,
                        EscalateTime = GetTime(EscHour, EscMinute, EscSec),
                        Expiration = Expiration,
                        ExpirationTime = GetTime(Hour, Minute, Sec),
                        IsAllEvents = IsAllEvent,
                        IsAnyResource = IsAnyResource,
                        IsPartnerAlarm = IsPartnerAlarm,
                        PartnerName = IsPartnerAlarm ? PartnerResourceItem?.Value : "All",
                        VideoMode = VideoStartupMode ? VideoModeType.LIVE : VideoModeType.PLAYBACK,
                        PreAlarmPlayback = VideoStartupTime,
                        Priority = Priority,
                        ProcedureId = AlarmProcedureVm.SelectedProcedure?.Id,
                        RelatedResources = AlarmRelatedResourceVm.SelectedRelatedResources?.Select(v => v.Id.ToString()).ToArray() ?? [],
                        SelectedCardHolders = SelectedCardHolder,
                        Users = AlarmUserVm.SelectedUsers?.Select(item => new Dravavik.Common.Models.Alarms.User
                        {
                            Id = item.Id.ToString(),
                            Name = item.Name
                        }).ToList() ?? new List<Dravavik.Common.Models.Alarms.User>(),
                        Roles = AlarmRoleVm.SelectedRoleList?.Select(item => item.Id.ToString()).ToArray() ?? []
                    }
                ],
                Condition = GetRuleConditions(),
                OnActions = GetUpdatedActionModel(OnOffActionVm.ActionOn),
                OffActions = GetUpdatedActionModel(OnOffActionVm.ActionOff),
                Name = Name,
                Enabled = IsEnabled,
                SuspensionInterval = DefaultSuspension,
                Id = Id,
                IsAlarm = true
            };
        }

        /// <summary>
        /// Loads one stored alarm into the editor. The lists are cleared first because
        /// LoadRuleCondition appends to them. Events, schedules and the partner list must already
        /// be loaded, since this method searches _eventFlatList, _groupItems, Schedules and
        /// PartnerResourceList.
        /// </summary>
        public void HandleSingleSelection(AlarmSearchModel alarmSearchModel)
        {
            _ruleEventList.Clear();
            _partnerDetails.Clear();

            LoadRuleCondition(alarmSearchModel.Condition);

            _alarmSearchModel = alarmSearchModel;

            Id = new Guid(alarmSearchModel.Id ?? Guid.Empty.ToString());
            Name = alarmSearchModel.Name;
            IsEnabled = alarmSearchModel.Enabled;

            var alarmExtraData = alarmSearchModel.AlarmExtraData?.FirstOrDefault();

            if (alarmExtraData != null)
            {
                // IsPartnerAlarm is assigned before IsAllEvent because the IsAllEvent callback
                // skips event selection for partner alarms.
                IsPartnerAlarm = alarmExtraData.IsPartnerAlarm;
                IsAllEvent = alarmExtraData.IsAllEvents;
                IsAnyResource = alarmExtraData.IsAnyResource;
                Priority = alarmExtraData.Priority;
                SelectedCardHolder = alarmExtraData.SelectedCardHolders;
                VideoStartupMode = alarmExtraData.VideoMode == VideoModeType.LIVE;
                AllowClosingwoHandling = alarmExtraData.AllowClosingwoHandling;
                EscalateAlarm = alarmExtraData.EscalateAlarm;
                // A missing or non-numeric time leaves the parsed value at 0, so the fields load
                // as 0:00:00.
                var _ = long.TryParse(alarmExtraData.EscalateTime, out long escTime);
                Expiration = alarmExtraData.Expiration;
                var __ = long.TryParse(alarmExtraData.ExpirationTime, out long expTime);
                (Hour, Minute, Sec) = LoadTime(expTime);
                (EscHour, EscMinute, EscSec) = LoadTime(escTime);
                VideoStartupTime = alarmExtraData.PreAlarmPlayback;
                // The group must hold an item with the stored partner name, and a stored partner
                // leaf's member name must contain the group's Type. This keeps two groups that
                // share a partner name apart.
                PartnerResourceGroup = PartnerResourceList.FirstOrDefault(v =>
                    v.Items.Any(k => k.Value == alarmExtraData.PartnerName) &&
                    _partnerDetails.Any(p => p.MemberName.Contains(v.Type)));
                // Set after the group because the group's change callback resets the item to the
                // group's first entry.
                PartnerResourceItem = PartnerResourceGroup?.Items?.FirstOrDefault(v => v.Value == alarmExtraData.PartnerName);
            }
            else
            {
                // Defaults for an alarm without extra data: expiration on at 172800 seconds
                // (48:00:00) and escalation off with 45 seconds (0:00:45). "Any resource" is on
                // only without the enterprise license.
                IsEnabled = true;
                IsPartnerAlarm = false;
                IsAnyResource = !IsEnterpriseLicenseApplied;
                IsAllEvent = true;
                (Hour, Minute, Sec) = LoadTime(172800);
                (EscHour, EscMinute, EscSec) = LoadTime(45);
                VideoStartupMode = true;
                VideoStartupTime = 30;
                Priority = 1;
                Expiration = true;
                AllowClosingwoHandling = false;
                EscalateAlarm = false;
            }

            // Reuses the stored schedule; if none matches, the first entry is used. When only the
            // "New Schedule" entry exists, choosing it opens the new-schedule dialog through the
            // SelectedSchedule setter.
            EventCondition scheduleData = _ruleEventList.FirstOrDefault(v => v.SourceType == SourceType.Schedule);
            SelectedSchedule = Schedules?.FirstOrDefault(s => s.Id == scheduleData?.SourceId) ??
                               Schedules?.FirstOrDefault();

            // Only real event groups remain: the schedule group and groups left with an Unknown
            // event type are dropped.
            List<EventCondition> ruleEventList = _ruleEventList.Where(s =>
                    s.SourceType != SourceType.Schedule && s.EventType != EventType.Unknown)
                .ToList();

            if (!IsPartnerAlarm)
            {
                EventCondition events = ruleEventList.FirstOrDefault();

                if (events == null)
                    SelectedEvent = _eventFlatList.FirstOrDefault();

                else
                {
                    // When the rule stores several events, each group is checked for how many of
                    // them it contains. If a group holds all but one of its events, the missing
                    // one being the custom item with EventCode -1, that custom item is selected.
                    // For example, a group of 4 events, one of them the -1 item, with 3 stored
                    // matches selects the custom item. Otherwise the group's event that matches
                    // the first stored event is used.
                    if (ruleEventList.Count > 1)
                    {
                        IEventItem matchingEvents = _groupItems.Select((v) =>
                            {
                                if (v is ConfigEventGroupVm eventGroupVm)
                                {
                                    List<EventVm> eventVms = ruleEventList
                                        .Select(e => eventGroupVm.EventList.FirstOrDefault(k =>
                                            k.EventType == DravavikEventHelper.TransformEventOnSourceType(e.EventType,
                                                e.SourceType)))
                                        .Where(d => d != null)
                                        .ToList();

                                    if (eventVms.Any() && eventVms.Count == eventGroupVm.EventList.Count - 1)
                                    {
                                        EventVm eventVm = eventGroupVm.EventList
                                            .FirstOrDefault(e => e.GetItem().EventCode == -1);

                                        if (eventVm != null)
                                            return eventVm;
                                    }

                                    return eventGroupVm.EventList.FirstOrDefault(k =>
                                        k.EventType ==
                                        DravavikEventHelper.TransformEventOnSourceType(events.EventType,
                                            events.SourceType));
                                }

                                return null;
                            })
                            .FirstOrDefault(k => k != null);

                        SelectedEvent = matchingEvents ?? _eventFlatList.FirstOrDefault();
                    }
                    else
                    {
                        // For one stored event, the flat list entry whose type matches the event's
                        // type, after transformation by source type, is used, or the first flat
                        // entry when none matches.
                        SelectedEvent = _eventFlatList
                            .Select(v =>
                            {
                                if (v.EventType != DravavikEventHelper.TransformEventOnSourceType(events.EventType,
                                        events.SourceType))
                                    return null;

                                return v;
                            })
                            .FirstOrDefault(k => k != null) ?? _eventFlatList.FirstOrDefault();
                    }
                }
            }


            // The stored events are passed along so the resource list can preselect the resources
            // that were saved.
            if (!IsPartnerAlarm && SelectedEvent != null)
            {
                var resources = DravavikEventHelper.GetResourceList(_eventService, ResourceVmList, SelectedEvent, false);
                AlarmResourceVm.LoadResources(resources, ruleEventList);
            }
            else if (IsPartnerAlarm)
            {
                var resources =
                    PartnerEventHelper.GetResourceList(_externalPartnerList, ResourceVmList, PartnerResourceGroup,
                        PartnerResourceItem);
                AlarmResourceVm.LoadResources(resources, ruleEventList);
            }

            AlarmProcedureVm.LoadProcedure(_procedureList);
            AlarmProcedureVm.LoadSelectedProcedure(alarmExtraData?.ProcedureId);

            // Related resources are the stream resources of the types accepted by IsValidResource,
            // sorted by name. A null stream list gives null here.
            List<ItemVm> monitorResources = _resourceService.ResourceStreamModels
                ?.Where(v => IsValidResource(v.ResourceType))
                .Select(s => new ItemVm
                {
                    Id = s.Id.ToString(),
                    Name = s.Name
                })
                .OrderBy(o => o.Name)
                .ToList();

            AlarmRelatedResourceVm.LoadRelatedResources(monitorResources, alarmExtraData?.RelatedResources);

            AlarmRoleVm.LoadSelectedRoles(alarmExtraData?.Roles);
            AlarmUserVm.LoadSelectedUser(alarmExtraData?.Users);

            // The access rows are cleared and reloaded from the stored partner filter between the
            // two RegisterCollection calls.
            RegisterCollection(AccessRuleConditions);
            AccessRuleConditions.Clear();

            ConfigAccessControlVm models = GetAccessControlVm();
            LoadAccessControlState(models);

            OnOffActionVm = LoadAction(alarmSearchModel.OnActions, alarmSearchModel.OffActions);
            RegisterCollection(AccessRuleConditions, false);

            // A copy of the action view model just built; any later replacement of OnOffActionVm
            // with a different instance counts as a change.
            OnOffActionVm actionVm = OnOffActionVm;
            RegisterProp("OnOffActionVm", () => !actionVm.Equals(OnOffActionVm));
            // The snapshot has to be taken after every field is loaded, so the loaded values and
            // not the defaults become the baseline for change detection.
            RegisterProps();


            // A new alarm starts dirty and is validated at once, so the Save state reflects the
            // defaults without any edit.
            if (Id == Guid.Empty)
            {
                SetDirty();
                ValidateError();
            }
        }

       

        /// <summary>
        /// Loads the lookup data the editor offers. Procedures and roles are always requested;
        /// users come either from Active Directory or from local accounts, and the unused source is
        /// a completed null task so WhenAll can wait on all four. Any exception is swallowed, which
        /// leaves the user, role and schedule lists as they were.
        /// </summary>
        public async System.Threading.Tasks.Task InitModel()
        {
            try
            {
                Task<List<ResourceModel>> procedures = _procedureService.GetProcedures();
                Task<List<AuthorizationRole>> roles = _userManagementService.GetAuthorizationRoles();

                bool isActiveDirectory = _authService.IsADUser;
                Task<List<UserAccount>> users = Task.FromResult<List<UserAccount>>(null!);
                Task<List<AdUserAccount>> adUsers = Task.FromResult<List<AdUserAccount>>(null!);


                if (isActiveDirectory)
                    adUsers = _userManagementService.GetAdUsers();
                else
                    users = _userManagementService.LoadUserAccounts();

                await Task.WhenAll(procedures, roles, adUsers, users);
                List<ResourceModel> procedure = await procedures;
                List<UserAccount> user = await users;
                List<AuthorizationRole> role = await roles;

                List<ItemVm> userResource = !isActiveDirectory ? user?.Select(v => new ItemVm
                {
                    Id = v.Id,
                    Name = v.Credentials.Username
                }).ToList() : (await adUsers)?.Select(v => new ItemVm
                {
                    Id = v.Id,
                    Name = v.Credentials.Username
                }).ToList();

                // Only procedures that are not deleted and are enabled can be picked.
                _procedureList = procedure?.Where(k => !k.IsDeleted && k.Enabled).Select(v => new ItemVm
                {
                    Id = v.Id.ToString(),
                    Name = v.Name,
                })
                    .ToList();
                AlarmUserVm.LoadUser(userResource);
                AlarmRoleVm.LoadRole(role);
                List<ItemVm> schedules = _scheduleList?.Select(v => new ItemVm
                    {
                        Id = v.Id,
                        Name = v.Name
                    })
                    .ToList()
                    ?? new List<ItemVm>();

                // The "New Schedule" entry with the empty Guid is kept last;
                // ExecuteAddNewScheduleCommand inserts new schedules before it, and the
                // SelectedSchedule setter treats it as the request to create one.
                Schedules = new ObservableCollection<ItemVm>(schedules) { new() { Id = Guid.Empty.ToString(), Name = "New Schedule" } };
            }
            catch (Exception)
            {
                // Safely handle exceptions
            }
            
        }

        /// <summary>
        /// Builds editable action view models from stored actions, leaving out the alarm action
        /// type that GetUpdatedActionModel adds back on save. Each action is cloned into the
        /// configuration Action model, and off actions are tagged with EventActionType.Off. Null
        /// input lists give empty action lists.
        /// </summary>
        public OnOffActionVm LoadAction(List<OnAction> onAction, List<OffAction> offActions)
        {
            OnOffActionVm onOffActionVm = new OnOffActionVm();
            
            onOffActionVm.ActionOn = new List<ActionManagerVm>();
            List<OnActionManagerVm> onActionManagerVms = onAction?.Where(a=> a.Type != AlarmActionType).Select(v =>
            {
                OnActionManagerVm onActionManagerVm = new OnActionManagerVm(_rulesService, _genericService, _resourceService, _monitorList, _externalPartnerList, _dialogService);

                onActionManagerVm.LoadModel(v.CloneToType<Dravavik.Configuration.Models.Action>());
                
                return onActionManagerVm;
            }).ToList();

            if (onActionManagerVms != null && onActionManagerVms.Any())
                onOffActionVm.ActionOn.AddRange(onActionManagerVms);

            onOffActionVm.ActionOff = new List<ActionManagerVm>();

            List<OffActionManagerVm> offActionManagerVms = offActions?.Where(a => a.Type != AlarmActionType).Select(v =>
            {
                OffActionManagerVm offActionManagerVm = new OffActionManagerVm(_rulesService, _genericService, _resourceService, _monitorList, _externalPartnerList, _dialogService){EventActionType = EventActionType.Off};

                offActionManagerVm.LoadModel(v.CloneToType<Dravavik.Configuration.Models.Action>());
                
                return offActionManagerVm;
            }).ToList();

            if (offActionManagerVms != null && offActionManagerVms.Any())
                onOffActionVm.ActionOff.AddRange(offActionManagerVms);

            return onOffActionVm;
        }

        /// <summary>
        /// Copies only the on and off action lists into the held payload model, which must already
        /// exist.
        /// </summary>
        public void LoadActionModels(RulePayloadModel rulePayloadModel)
        {
            _rulePayloadModel.OnActions = rulePayloadModel.OnActions;
            _rulePayloadModel.OffActions = rulePayloadModel.OffActions;
        }

        /// <summary>
        /// Clears child selections and change tracking first. No items leaves the editor empty in
        /// single mode, two or more switch to multi mode, and exactly one is loaded in full.
        /// </summary>
        public void LoadModel(params AlarmItemVm[] items)
        {
            Unload();

            if (items == null || items.Any() == false)
            {
                AreMultipleSelected = false;
                return;
            }

            AreMultipleSelected = items.Length > 1;
            SelectedItems = items.ToList();

            if (AreMultipleSelected)
            {
                _alarmItemVms = items;
                HandleMultiSelection();
            }
            else
            {
                _alarmItemVm = items[0];
                _alarmItemVms = null;
                HandleSingleSelection(_alarmItemVm.ResourceModel);
            }
        }

        /// <summary>
        /// Captures the current values in locals; each registered predicate reports a change when
        /// the live value differs from its captured one. In multi mode only the shared enabled flag
        /// is tracked, while single mode also tracks the five child view models.
        /// </summary>
        public void RegisterProps()
        {
            if (AreMultipleSelected)
            {
                var enable = IsMultiEnable;
                RegisterProp("IsMultiEnable", () => enable != IsMultiEnable);
            }
            else
            {
                var name = Name;
                var enable = IsEnabled;
                var schedule = SelectedSchedule;
                var isPartnerAlarm = IsPartnerAlarm;
                var isAllEvent = IsAllEvent;
                var anyResources = IsAnyResource;
                var priority = Priority;
                var videoStartup = VideoStartupMode;
                var videoStartUpTime = VideoStartupTime;
                var allowClosing = AllowClosingwoHandling;
                var isAlarmEscalated = EscalateAlarm;
                var isExpiration = Expiration;
                var expHour = Hour;
                var expMin = Minute;
                var expSec = Sec;
                var escHour = EscHour;
                var escMin = EscMinute;
                var escSec = EscSec;
                var selectedEvent = SelectedEvent;
                RegisterProp("Name", () => Name != name);
                RegisterProp("IsEnabled", () => IsEnabled != enable);
                RegisterProp("SelectedSchedule", () => SelectedSchedule != schedule);
                RegisterProp("IsPartnerAlarm", () => IsPartnerAlarm != isPartnerAlarm);
                RegisterProp("IsAllEvent", () => IsAllEvent != isAllEvent);
                RegisterProp("IsAnyResource", () => IsAnyResource != anyResources);
                RegisterProp("Priority", () => Priority != priority);
                RegisterProp("VideoStartupMode", () => VideoStartupMode != videoStartup);
                RegisterProp("AllowClosingwoHandling", () => AllowClosingwoHandling != allowClosing);
                RegisterProp("EscalateAlarm", () => EscalateAlarm != isAlarmEscalated);
                RegisterProp("Expiration", () => Expiration != isExpiration);
                RegisterProp("Hour", () => Hour != expHour);
                RegisterProp("Minute", () => Minute != expMin);
                RegisterProp("Sec", () => Sec != expSec);
                RegisterProp("EscHour", () => EscHour != escHour);
                RegisterProp("EscMinute", () => EscMinute != escMin);
                RegisterProp("EscSec", () => EscSec != escSec);
                RegisterProp("VideoStartupTime", () => VideoStartupTime != videoStartUpTime);
                RegisterProp("SelectedEvent", () => SelectedEvent != selectedEvent);

                RegisterObject(AlarmRoleVm, false);
                RegisterObject(AlarmUserVm, false);
                RegisterObject(AlarmResourceVm, false);
                RegisterObject(AlarmProcedureVm, false);
                RegisterObject(AlarmRelatedResourceVm, false);
            }
        }

        /// <summary>
        /// Clears change status on this model and its children, then clears the dirty flag.
        /// </summary>
        public void Reset()
        {
            ResetChangeStatus();
            SetDirty(false);
        }

        /// <summary>
        /// Child models are reset before the base so that none keeps an old change state.
        /// </summary>
        public override void ResetChangeStatus()
        {
            AlarmResourceVm.ResetChangeStatus();
            AlarmRoleVm.ResetChangeStatus();
            AlarmRelatedResourceVm.ResetChangeStatus();
            AlarmUserVm.ResetChangeStatus();
            AlarmProcedureVm.ResetChangeStatus();
            base.ResetChangeStatus();
        }

        /// <summary>
        /// For a single alarm, only a payload with an empty Id is sent, as an add; any other
        /// payload returns false. An add succeeds only when the response carries a non-blank Id.
        /// That Id is parsed as a Guid, so a non-Guid Id throws and the method returns false. The
        /// spinner is hidden in finally even when suppressSpinner prevented showing it.
        /// </summary>
        public async Task<bool> Save(bool suppressSpinner, RulePayloadModel payload)
        {
            bool status = false;

            if (!suppressSpinner)
                ShowProgressSpinner();

            try
            {
                if (AreMultipleSelected == false)
                {
                    if (payload.Id == Guid.Empty)
                    {
                        var response = await _rulesService.AddAlarms(payload);

                        if (!string.IsNullOrWhiteSpace(response?.Id))
                        {
                            _alarmSearchModel.Id = response.Id;
                            _alarmItemVm.Id = Guid.Parse(response.Id);
                            status = true;
                        }
                    }
                }
                else
                {
                    // Every selected alarm gets the same enabled state, taken from IsMultiEnable.
                    var alarmId = SelectedItems?.Select(v => v.ResourceModel.Id.ToString()).ToList();

                    if (await _rulesService.BulkAlarmStateUpdate(alarmId, IsMultiEnable))
                    {
                        status = true;
                        // After a successful bulk update, the new state becomes the baseline; only
                        // the base status is reset because multi mode tracks no child models.
                        base.ResetChangeStatus();
                        RegisterProps();
                    }
                }

                return status;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                HideProgressSpinner();
            }
        }

        /// <summary>
        /// Resets child models and removes all registered change predicates, so the next load
        /// starts its snapshot from scratch.
        /// </summary>
        public void Unload()
        {
            AlarmResourceVm.Reset();
            AlarmRoleVm.Reset();
            AlarmRelatedResourceVm.Reset();
            AlarmUserVm.Reset();
            AlarmProcedureVm.Reset();
            ClearRegistries();
            SetDirty(false);
        }

        /// <summary>
        /// The action configuration needs the enterprise license and either "any resource" or at
        /// least one selected resource.
        /// </summary>
        internal bool CanExecuteConfigAction()
        {
            if (IsEnterpriseLicenseApplied)
            {
                return IsAnyResource || AlarmResourceVm.SelectedResources?.Any() is true;
            }
            return false;
        }

        internal void LoadAccessControlState(ConfigAccessControlVm models)
        {
            AdvancedFilter advancedFilter = models.GetEventState();
            bool isEventSet = advancedFilter?.Conditions?.Any() is true;

            if (isEventSet)
            {
                _partnerConfig = new RuleCondition()
                {
                    Conditions = advancedFilter.Conditions?.Select(v => new RuleCondition()
                    {
                        MemberName = GetMemberName(v.ConditionOn, models is LPRAccessControlVm),
                        Operator = v.Operator = v.Operator,
                        TargetValue = GetTargetValue(v.Value, v.Operator.ToString()),
                        Scope = Scope.Event,
                        NameDisplayText = v.NameDisplayText,
                        SelectedRuleDisplayText = v.SelectedRuleDisplayText,
                        SelectedValueDisplayText = v.SelectedValueDisplayText
                    })
                        .ToList(),
                    MemberName = null,
                    Operator = advancedFilter.IsAnd ? Operator.And : Operator.Or,
                    Scope = Scope.EventCondition,
                    TargetValue = null,
                };

                // The new _partnerConfig has its own list, so the old partner leaves are dropped
                // before the rows are rebuilt.
                _partnerDetails.Clear();
                AccessRuleConditions.Clear();

                List<AccessRuleConditionVm> accessRuleConditionVms = _partnerConfig.Conditions?.Select(c => new AccessRuleConditionVm
                {
                    Islpr = models is LPRAccessControlVm,
                    Name = GetConditionOn(c.MemberName),
                    SelectedRule = GetOperator(c.TargetValue, c.Operator.ToString()),
                    SelectedValue = GetTargetValue(c.TargetValue, c.Operator.ToString()),
                    NameDisplayText = c.NameDisplayText,
                    SelectedRuleDisplayText = c.SelectedRuleDisplayText,
                    SelectedValueDisplayText = c.SelectedValueDisplayText

                })
                    .ToList();

                if (accessRuleConditionVms?.Any() is true)
                {
                    AccessRuleConditions.AddRange(accessRuleConditionVms);
                    ValidateError();
                }
            }
        }

        /// <summary>
        /// Restores the schedule chosen before the dialog opened. The setter then records the
        /// dialog entry as the previous value; restoring a normal schedule does not reopen the
        /// dialog.
        /// </summary>
        internal void ResetSchedule()
        {
            if (_lastSelectedSchedule != null)
            {
                SelectedSchedule = _lastSelectedSchedule;
                ValidateError();
            }
        }

        /// <summary>
        /// Multi selection skips validation because its only editable value is the shared enabled
        /// flag.
        /// </summary>
        protected override void OnEnabledChanged()
        {
            if (AreMultipleSelected == false)
                ValidateError();
        }

        /// <summary>
        /// Builds a new alarm from one imported row with fixed defaults. Comma lists skip empty
        /// parts, so "Operators,,Admins" gives two role names. Users and roles are matched by exact
        /// name against the loaded lists, and unknown names are dropped. The current
        /// SelectedSchedule and off actions are used, so a schedule must be selected.
        /// </summary>
        public RulePayloadModel GetModel(BulkAlarmDataModel v)
        {
            var relatedResources = v.ReleatedResource?.Split(",", StringSplitOptions.RemoveEmptyEntries);
            var selectedRoles = v.UserRole?.Split(",", StringSplitOptions.RemoveEmptyEntries);
            var selectUsers = v.UserName?.Split(",", StringSplitOptions.RemoveEmptyEntries);
            return new RulePayloadModel
            {
                AlarmExtraData =
                [
                    new AlarmExtraData
                    {
                        AllowClosingwoHandling = false,
                        EscalateAlarm = false,
                        EscalateTime = "45",
                        Expiration = false,
                        ExpirationTime = "172800",
                        IsAllEvents = false,
                        IsAnyResource = false,
                        IsPartnerAlarm = false,
                        PartnerName = IsPartnerAlarm ? PartnerResourceItem?.Value : "All",
                        VideoMode = VideoModeType.LIVE,
                        PreAlarmPlayback = 30,
                        Priority = 1,
                        ResourceIPs = relatedResources,
                        Users = AlarmUserVm.UserList?.Where(s => selectUsers != null && selectUsers.Any(d => d == s.Name)).Select(item =>
                            new Dravavik.Common.Models.Alarms.User
                            {
                                Id = item.Id.ToString(),
                                Name = item.Name
                            }).ToList() ?? new List<Dravavik.Common.Models.Alarms.User>(),
                        Roles = AlarmRoleVm.RoleList?.Where(r => selectedRoles != null && selectedRoles.Any(u => u == r.Name))
                            .Select(item => item.Id.ToString()).ToArray() ?? [],
                    }
                ],
                Condition = GetBulkAlarmRuleConditions(v.EventName, v.EventText, v.TriggeringResource),
                OnActions = GetOnActionModels(relatedResources != null && relatedResources.Any()),
                OffActions = GetUpdatedActionModel(OnOffActionVm.ActionOff),
                Name = v.AlarmName,
                Enabled = true,
                SuspensionInterval = DefaultSuspension,
                Id = default,
                IsAlarm = true
            };
        }

        /// <summary>
        /// Removes everything up to the first dot when the dot is not the first character, then
        /// shows MessageXml as "Message". For example, "LPRTypeEvent.Plate" gives "Plate".
        /// </summary>
        private static string GetConditionOn(string memberName)
        {
            var val = memberName.IndexOf('.') > 0 ? memberName.Substring(memberName.IndexOf('.') + 1) : memberName;
            return val == MessageXml ? "Message" : val;
        }

        private static string GetConditionValue(string v, string @operator)
        {
            if (v != "" && @operator == "XPath")
            {
                int startIndex = v.IndexOf('\'') + 1;
                int endIndex = v.LastIndexOf('\'');

                // Extract the substring between the first and last single quotes if found
                if (startIndex > 0 && endIndex > startIndex && endIndex <= v.Length)
                {
                    return v.Substring(startIndex, endIndex - startIndex);
                }
            }

            return v;
        }

        /// <summary>
        /// For example, ("Message", true) gives "LPRTypeEvent.MessageXml" and ("Plate", false)
        /// gives "AccessControlTypeEvent.Plate".
        /// </summary>
        private static string GetMemberName(string memberName, bool isLpr)
        {
            var partnerStartUpType = isLpr ? LPRTypeEvent : AccessControlTypeEvent;
            return $"{partnerStartUpType}.{(memberName == "Message" ? MessageXml : memberName)}";
        }

        /// <summary>
        /// Gives the rule shown for a row: for XPath, the quoted text (or the whole value when no
        /// quoted part is found); for any other operator, the operator's name.
        /// </summary>
        private static string GetOperator(string v, string @operator)
        {
            if (v != "" && @operator == "XPath")
            {
                int startIndex = v.IndexOf('\'') + 1;
                int endIndex = v.LastIndexOf('\'');
                if (startIndex > 0 && endIndex > startIndex && endIndex <= v.Length)
                {
                    return v.Substring(startIndex, endIndex - startIndex);
                }

                return v;
            }

            return @operator;
        }

        /// <summary>
        /// Health monitor events get a CompoundLogic group and all other sources an And group. The
        /// caller fills in Conditions.
        /// </summary>
        private static RuleCondition GetRuleOnSourceType(SourceType sourceType)
        {
            RuleCondition condition;

            if (sourceType == SourceType.HEALTH_MONITOR_SOURCE)
            {
                condition = new RuleCondition
                {
                    Operator = Operator.CompoundLogic,
                    Scope = Scope.EventCondition,
                };
            }
            else
            {
                condition = new RuleCondition
                {
                    Operator = Operator.And,
                    Scope = Scope.EventCondition,
                };
            }

            return condition;
        }

        private static string GetTargetValue(string v, string @operator)
        {
            return @operator == "XPath" ? ".//*[contains(text(),'" + v + "')]" : v;
        }

        /// <summary>
        /// Total seconds as text, as stored in the alarm extra data; for example, 48h 0m 0s gives
        /// "172800".
        /// </summary>
        private static string GetTime(int hour, int min, int sec)
        {
            return (((hour * 60) * 60) + (min * 60) + sec).ToString();
        }

        private static int GetTotalSeconds(int hour, int min, int sec)
        {
            return (int)(((hour * 60) * 60) + (min * 60) + sec);
        }

        /// <summary>
        /// Event types listed here never become rule conditions; GetSelectedEvents filters them
        /// out.
        /// </summary>
        private static bool IsValidEventType(EventType eventTye)
        {
            switch (eventTye)
            {
                case EventType.LprDuplicateCancelEvent:
                case EventType.LprDuplicateDetectEvent:
                case EventType.LprListDatabaseDeleteEvent:
                case EventType.LprListDatabaseInsertEvent:
                case EventType.LprOthersEvent:
                case EventType.LprTestEvent:
                case EventType.VehiclePlateNotDetectedEvent:
                case EventType.StorageUsageThresholdEvent:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Resource types that can be offered as related resources of an alarm.
        /// </summary>
        private static bool IsValidResource(ResourceType type)
        {
            switch (type)
            {
                case ResourceType.DIFood:
                case ResourceType.VStream:
                case ResourceType.Url:
                case ResourceType.VirtualCamera:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Splits stored seconds into hour, minute and second fields without wrapping hours into
        /// days. For example, 172800 gives (48, 0, 0) and 3723 gives (1, 2, 3).
        /// </summary>
        private static (int Hour, int Minute, int Sec) LoadTime(long totalSeconds)
        {
            int hours = (int)(totalSeconds / 3600);

            // Here we take the remainder
            int remainder = (int)(totalSeconds % 3600);
            int minutes = remainder / 60;
            int seconds = remainder % 60;

            return (hours, minutes, seconds);
        }

        /// <summary>
        /// Reruns validation when rows are added or removed, since a partner alarm needs at least
        /// one row.
        /// </summary>
        private void AccessRuleConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ValidateError();
        }

        private bool CanExecuteAddNewSchedule()
        {
            return ScheduleConfigDialogVm.IsDirty && !ScheduleConfigDialogVm.HasError;
        }

        private void ExecuteActionsCommand()
        {
            ActionConfigCommand?.Execute();
        }

        /// <summary>
        /// The dialog stays open when the schedule does not save. After a save, the stored schedule
        /// is read back and inserted just before the "New Schedule" entry, then selected. A null
        /// result only hides the spinner. Exceptions hide the spinner and are otherwise ignored.
        /// </summary>
        private async void ExecuteAddNewScheduleCommand()
        {
            try
            {
                if (await ScheduleConfigDialogVm.Save())
                {
                    _dialogService.HideDialog(_scheduleDialog);

                    ShowProgressSpinner();
                    Schedule schedule = await _scheduleService.GetScheduleById(_scheduleConfigDialogVm.ScheduleId);

                    if (schedule != null)
                    {
                        var itemVm = new ItemVm
                            { Id = _scheduleConfigDialogVm.ScheduleId.ToString(), Name = schedule.Name };
                        if (Schedules.Count > 0)
                            Schedules.Insert(Schedules.Count - 1, itemVm);
                        else
                            Schedules.Add(itemVm);
                        SelectedSchedule = itemVm;
                        ValidateError();
                    }

                    HideProgressSpinner();
                }
            }
            catch (Exception)
            {
                HideProgressSpinner();
            }
        }

        /// <summary>
        /// Cancelling the new-schedule dialog restores the schedule chosen before it opened.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            _dialogService.HideDialog(_scheduleDialog);
            ResetSchedule();
        }

        private void ExecuteDialogOkCommand()
        {
            _dialogService.HideDialog(_infoDialog);
        }

        /// <summary>
        /// The argument is inverted: true selects event mode (IsPartnerAlarm false), while false or
        /// null selects partner mode.
        /// </summary>
        private void ExecuteEventModeChanged(bool? isPartnerAlarm)
        {
            IsPartnerAlarm = isPartnerAlarm.GetValueOrDefault() == false;
            OnIsPartnerAlarmChanged();

            ValidateError();
        }

        private void ExecuteLprConfigurationCommand()
        {
            LPRConfigCommand?.Execute(null);
        }

        private void ExecuteSelectedEventCommand(ConfigEventVm eventVm)
        {
            SelectedEvent = eventVm;

            if (SelectedEvent != null)
            {
                List<ResourceItem> resources =
                    DravavikEventHelper.GetResourceList(_eventService, ResourceVmList, SelectedEvent);

                AlarmResourceVm.LoadResources(resources);
            }
        }

        /// <summary>
        /// Returns the enabled leaf events and rebuilds _groupItems. Enabled groups with an event
        /// list are expanded recursively; nested groups are expanded whatever their own enabled
        /// flag; disabled items at the top level are skipped.
        /// </summary>
        private List<IEventItem> FlatEventList(List<IEventItem> eventList)
        {
            _groupItems = new List<IEventItem>();
            List<IEventItem> eventVMs = new List<IEventItem>();

            eventList?.ForEach(v =>
            {
                if (v is ConfigEventGroupVm { EventList: not null, IsEnabled: true } eventGroupVm)
                {
                    eventVMs.AddRange(GetEventItems(v));

                    // In this group, the vehicle detection subgroup gets an "All Vehicle
                    // Detection" item with EventCode -1 at the front. It copies the related
                    // resources of the subgroup's first event. The item is inserted after the
                    // group was flattened, so it is not in the returned list but is in the group
                    // list HandleSingleSelection and GetSelectedEventItems search.
                    if (string.Equals(v.EventDisplayText, "Valnebex Camera AI", StringComparison.OrdinalIgnoreCase))
                    {
                        // Access camera vehicle detection group event 
                        if (eventGroupVm.EventList.FirstOrDefault(k => k.EventType == EventType.VehicleDetection) is
                                ConfigEventGroupVm configEventGroupVm)
                        {
                            //Add custom vehicle detection event
                            configEventGroupVm.EventList.Insert(0, new ConfigEventVm(new EventModel
                                {
                                    EventDisplayText = "All Vehicle Detection",
                                    EventCode = -1,
                                    EventSourceName = "Vehicle Detection",
                                    RelatedResources = configEventGroupVm.EventList[0].GetItem().RelatedResources
                                }
                            ));
                        }
                    }
                }

                
                else if(v is ConfigEventVm { IsEnabled: true } eventVm)
                {
                    eventVMs.Add(v);
                }
            });

            return eventVMs;
        }

        /// <summary>
        /// Depth-first expansion: each group is recorded in _groupItems and its children are
        /// expanded, a single event yields itself, and any other item yields nothing.
        /// </summary>
        private List<IEventItem> GetEventItems(IEventItem eventItem)
        {
            if (eventItem is ConfigEventGroupVm eventGroupVm)
            {
                _groupItems.Add(eventGroupVm);
                return eventGroupVm.EventList.SelectMany(GetEventItems).ToList();
            }

            if (eventItem is ConfigEventVm)
            {
                return new List<IEventItem> { eventItem };
            }

            return new List<IEventItem>();
        }

        /// <summary>
        /// When the selected events include a database status change, one condition group is built
        /// for each reference id in the "Operational Databases" data. Each group carries that id as
        /// its SourceId, and GetRuleConditions joins them with Or, so the alarm fires for any of
        /// those databases. Only the first such event is used.
        /// </summary>
        private List<RuleCondition> GetDatabaseStatusEvent(List<ResourceItem> resources)
        {
            List<RuleCondition> conditions = new List<RuleCondition>();

            EventCondition eventCondition = GetSelectedEvents(resources, IsAnyResource)?.
                FirstOrDefault(v => v.EventType == EventType.DatabaseStatusChangedEvent);

            if (eventCondition != null)
            {
                var guids = _eventService.GetEventReferenceDataModel("Operational Databases");
                foreach (var guid in guids)
                {
                    RuleCondition condition = GetRuleOnSourceType(eventCondition.SourceType);

                    condition.Conditions = new List<RuleCondition>
                    {
                        new()
                        {
                            MemberName = SourceTypeMember,
                            Operator = Operator.Equal,
                            TargetValue = eventCondition.SourceType.ToString()
                        },
                        new()
                        {
                            MemberName = EventTypeMember,
                            Operator = Operator.Equal,
                            TargetValue = eventCondition.EventType.ToString()
                        },
                        new()
                        {
                            MemberName = EventStateMember,
                            Operator = Operator.Equal,
                            TargetValue = eventCondition.EventState.ToString()
                        },
                        new()
                        {
                            MemberName = SourceId,
                            Operator = Operator.Equal,
                            TargetValue = guid.ToString()
                        },
                    };

                    conditions.Add(condition);
                }
            }



            return conditions;
        }

        /// <summary>
        /// Copies the partner filter for the payload. The child leaves are copied with member,
        /// operator, scope and target only, so their display texts are not saved in the rule.
        /// </summary>
        private RuleCondition GetPartnerConfigConditions()
        {
            return new RuleCondition
            {
                MemberName = _partnerConfig.MemberName,
                Operator = _partnerConfig.Operator,
                Scope = _partnerConfig.Scope,
                TargetValue = _partnerConfig.TargetValue,
                Conditions = _partnerConfig.Conditions?.Select(v => new RuleCondition
                {
                    MemberName = v.MemberName?.ToString(),
                    Operator = v.Operator,
                    Scope = v.Scope,
                    TargetValue = v.TargetValue?.ToString(),
                }).ToList()
            };
        }

        /// <summary>
        /// Turns each usable selected event into an event group of source type, event type and
        /// event state leaves. Unknown sources and database status events are left to
        /// GetDatabaseStatusEvent. Application status events match any state containing "Ready". A
        /// SourceId leaf is added only for a specific resource, and an XPath leaf only for external
        /// events with text.
        /// </summary>
        internal static List<RuleCondition> GetResourceConditions(List<ResourceItem> resources, bool isAnyResource)
        {
            List<RuleCondition> conditions = GetSelectedEvents(resources, isAnyResource)
                .Where(r => r.SourceType != SourceType.Unknown && r.EventType != EventType.DatabaseStatusChangedEvent)
                .Select(s =>
                {
                   RuleCondition condition = GetRuleOnSourceType(s.SourceType);

                    condition.Conditions = new List<RuleCondition>
                    {
                        new()
                        {
                            MemberName = SourceTypeMember,
                            Operator = Operator.Equal,
                            TargetValue = s.SourceType.ToString()
                        },
                        new()
                        {
                            MemberName = EventTypeMember,
                            Operator = Operator.Equal,
                            TargetValue = s.EventType.ToString()
                        },
                        new()
                        {
                            MemberName = EventStateMember,
                            Operator = s.EventType == EventType.ApplicationStatusChangedEvent ? Operator.Contains : Operator.Equal,
                            TargetValue = s.EventType == EventType.ApplicationStatusChangedEvent ? "Ready" : s.EventState.ToString()
                        }
                    };

                    if (s.SourceId != null)
                    {
                        condition.Conditions.Add(new RuleCondition
                        {
                            MemberName = SourceId,
                            Operator = Operator.Equal,
                            TargetValue = s.SourceId
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(s.ExtraDataXml) && s.EventType == EventType.ExternalEvent)
                        condition.Conditions.Add(new RuleCondition()
                        {
                            MemberName = ExtraDataXml,
                            Operator = Operator.XPath,
                            TargetValue = s.ExtraDataXml
                        });

                    return condition;
                })
                .ToList();

            return conditions;
        }

        /// <summary>
        /// Root And group: the schedule condition first, then the event conditions, then the
        /// partner filter for partner alarms. The branches below choose which resource and event
        /// pairs become conditions, based on IsAllEvent, IsAnyResource and IsPartnerAlarm. A
        /// partner alarm with all events set falls through to the selected resources.
        /// </summary>
        private RuleCondition GetRuleConditions()
        {
            RuleCondition ruleCondition = new RuleCondition
            {
                Operator = Operator.And,
                Scope = Scope.CompoundLogic,
                Conditions = new List<RuleCondition> { GetScheduleConditions() }
            };

            List<ResourceItem> selectedResource;

            if (!IsAllEvent && IsAnyResource && SelectedEvent != null && IsPartnerAlarm == false)
            {
                // The first offered resource, with its own source type (Camera for video channels, which
                // GetRelatedSourceType names VideoSource), as the rules page takes it.
                selectedResource = AlarmResourceVm.ResourceList.Take(1).ToList();
            }
            else if (!IsAllEvent && IsAnyResource && IsPartnerAlarm && PartnerResourceItem != null)
            {
                var resource = new ResourceItem();
                resource.SourceType = SourceType.PartnerServices;
                switch (PartnerResourceItem.Type)
                {
                    case "LPR":
                        resource.EventType = EventType.LprPlate;
                        break;
                    case "AccessControl":
                        resource.EventType = EventType.AccessControlCardholder;
                        break;
                    default:
                        resource.EventType = EventType.PartnerHeartbeat;
                        break;
                }

                resource.ConditionEventType = resource.EventType;
                selectedResource = new List<ResourceItem> { resource };
            }
            else if (IsAllEvent && !IsAnyResource && !IsPartnerAlarm)
            {
                // Each flat event whose related source type matches the first selected resource's
                // source type is paired with every selected resource. For example, 2 selected
                // cameras and 5 camera events give 10 items.
                selectedResource = _eventFlatList
                    .Where(e => DravavikEventHelper.GetRelatedSourceType(e.GetItem().RelatedResources.Trim()) ==
                                AlarmResourceVm.SelectedResources?.FirstOrDefault()?.SourceType)
                    .SelectMany(v =>
                        AlarmResourceVm.SelectedResources?.Select(s => new ResourceItem
                        {
                            ResourceId = s.ResourceId,
                            EventType = v.EventType,
                            ConditionEventType = v.ConditionEventType,
                            SourceType = s.SourceType
                        }))
                    .ToList();
            }
            else if (IsAllEvent && IsAnyResource && !IsPartnerAlarm)
            {
                // With all events and any resource, each flat event becomes one item without a
                // resource id, so every source of that event matches.
                selectedResource = _eventFlatList?.Select(s =>
                        new ResourceItem
                        {
                            EventType = s.EventType,
                            ConditionEventType = s.ConditionEventType,
                            SourceType = DravavikEventHelper.GetRelatedSourceType(s.GetItem().RelatedResources)
                        })
                    .ToList();
            }
            else
            {
                selectedResource = AlarmResourceVm.SelectedResources?.ToList();
            }

            // A single "all group events" selection is replaced by every event of its group,
            // without the custom -1 item.
            if (selectedResource?.Count == 1 && selectedResource[0].EventType == EventType.AllGroupEvents)
            {
                selectedResource = GetSelectedEventItems(selectedResource[0])
                    .Select(s =>
                        new ResourceItem
                        {
                            EventType = s.EventType,
                            ConditionEventType = s.ConditionEventType,
                            SourceType = DravavikEventHelper.GetRelatedSourceType(s.GetItem().RelatedResources)
                        })
                    .ToList();
            }

            var databaseConditions = GetDatabaseStatusEvent(selectedResource);

            List<RuleCondition> resourceConditions = GetResourceConditions(selectedResource, IsAnyResource);
            List<RuleCondition> conditions = resourceConditions.Concat(databaseConditions).ToList();

            if (conditions.Any())
            {
                // The event conditions are wrapped in an Or group when all events are selected,
                // when database and resource conditions are mixed, or when there is more than one
                // condition. A single condition is instead added beside the schedule
                // condition, so both must hold.
                if (IsAllEvent || (databaseConditions.Any() && resourceConditions.Any()) || conditions.Count > 1)
                {
                    RuleCondition logic = new RuleCondition
                    {
                        Operator = Operator.Or,
                        Scope = Scope.CompoundLogic,
                        Conditions = conditions,
                    };

                    ruleCondition.Conditions.Add(logic);
                }
                else
                {
                    ruleCondition.Conditions.AddRange(conditions);
                }
            }

            // The partner filter is added only for partner alarms that have filter leaves, beside
            // the schedule and event conditions in the root And.
            if (_partnerConfig?.Conditions?.Any() is true && IsPartnerAlarm)
            {
                ruleCondition.Conditions.Add(GetPartnerConfigConditions());
            }

            return ruleCondition;
        }

        /// <summary>
        /// Collects all events of the groups that contain an event whose display text equals the
        /// resource's event name, ignoring case. Custom items with EventCode -1 are left out. When
        /// several groups match, their events are combined.
        /// </summary>
        private List<IEventItem> GetSelectedEventItems(ResourceItem resourceItem)
        {
            List<IEventItem> eventItems = _groupItems.SelectMany(v =>
            {
                if (v is ConfigEventGroupVm configEventGroupVm)
                {
                    if (configEventGroupVm.EventList
                        .Any(k => string.Equals(k.EventDisplayText, resourceItem.EventName,
                            StringComparison.OrdinalIgnoreCase)))
                    {
                        return configEventGroupVm.EventList
                            .Where(k => !((k.GetItem().EventCode == -1)))
                            .Cast<IEventItem>();
                    }
                }

                return [];
            }).ToList();

            return eventItems;
        }

        /// <summary>
        /// Makes the rule hold only while the selected schedule is on. SelectedSchedule must be
        /// non-null when this is called.
        /// </summary>
        private RuleCondition GetScheduleConditions()
        {
            return new RuleCondition
            {
                Conditions = new List<RuleCondition>
                {
                    new()
                    {
                        MemberName = SourceTypeMember,
                        Operator = Operator.Equal,
                        Scope = Scope.Event,
                        TargetValue = "Schedule"
                    },
                    new()
                    {
                        MemberName = EventTypeMember,
                        Operator = Operator.Equal,
                        Scope = Scope.Event,
                        TargetValue = "Schedule"
                    },
                    new()
                    {
                        MemberName = EventStateMember,
                        Operator = Operator.Equal,
                        Scope = Scope.Event,
                        TargetValue = "On"
                    },
                    new()
                    {
                        MemberName = SourceId,
                        Operator = Operator.Equal,
                        Scope = Scope.Event,
                        TargetValue = SelectedSchedule.Id
                    }
                },
                Scope = Scope.EventCondition
            };
        }

        /// <summary>
        /// Turns resources into On-state event conditions. The resource id is dropped when any
        /// resource is allowed, and the condition uses ConditionEventType rather than the shown
        /// event type. External events carry their listener text as an XPath. A null list gives an
        /// empty list.
        /// </summary>
        private static List<EventCondition> GetSelectedEvents(List<ResourceItem> resources, bool isAnyResource)
        {
            return resources?.Where(r => IsValidEventType(r.EventType))
                               .Select(v => new EventCondition
                               {
                                   SourceId = isAnyResource ? null : v.ResourceId,
                                   EventState = EventState.On,
                                   SourceType = v.SourceType,
                                   EventType = v.ConditionEventType,
                                   ExtraDataXml = v.EventType == EventType.ExternalEvent ? GetTargetValue(v.ListenerText, "XPath") : null
                               }).ToList()
                           ?? [];
        }

        /// <summary>
        /// Maps each action view model to its model and always ends the list with the default alarm
        /// action; a null or empty input gives only that action. LoadAction removes it again on
        /// reload.
        /// </summary>
        private List<ActionModel> GetUpdatedActionModel(List<ActionManagerVm> actionVm)
        {
            ActionModel defaultModel = new ActionModel()
            {
                Type = AlarmActionType,
                Data = new
                {
                    Id = AlarmActionId,
                    EventState = 0,
                    ShowOnLiveView = false
                }
            };

            List<ActionModel> actions = actionVm?.Select(v => v.GetModel()).ToList();

            if (actions != null && actions.Any())
            {
                actions.Add(defaultModel);
            }
            else
            {
                actions = new List<ActionModel>
                {
                    defaultModel
                };

            }

            return actions;
        }

        /// <summary>
        /// The alarm action always comes first; the live view action uses the empty Guid as its Id.
        /// </summary>
        private List<ActionModel> GetOnActionModels(bool isLiveActionAdded)
        {
            List<ActionModel> actions = new()
                {
                    new()
                    {
                        Type = AlarmActionType,
                        Data = new
                        {
                            Id = AlarmActionId,
                            EventState = 0,
                            ShowOnLiveView = false
                        }
                    }
                };

            if (isLiveActionAdded)
            {
                ActionModel liveAction = new ActionModel
                {
                    Type = LiveViewActionType,
                    Data = new
                    {
                            Id = Guid.Empty
                    }
                };
                actions.Add(liveAction);
            }
            return actions;
        }

        /// <summary>
        /// The shared flag starts on only when every selected alarm is enabled; for example, 3
        /// enabled alarms and 1 disabled alarm start it off.
        /// </summary>
        private void HandleMultiSelection()
        {
            IsMultiEnable = _alarmItemVms.All(s => s.ResourceModel.Enabled);
            RegisterProps();
        }

        /// <summary>
        /// Fetches the event tree and flattens it. On an exception both fields keep their previous
        /// values, and code that reads _eventFlatList relies on this load having succeeded.
        /// </summary>
        private async void LoadModels()
        {
            try
            {
                EventList = await _eventService.GetEventsAsync(false, true);
                _eventFlatList = FlatEventList(EventList);
            }
            catch (Exception)
            {
                // Safely handle exceptions
            }
        }

        /// <summary>
        /// Walks the stored condition tree. Each child group with leaves becomes one
        /// EventCondition, its leaves mapped by member name; Enum.Parse ignores case but throws on
        /// unknown text. Partner-prefixed leaves go to _partnerDetails, which then also backs
        /// _partnerConfig. Groups holding other groups yield an EventCondition with default values,
        /// and the method recurses into every child group.
        /// </summary>
        private void LoadRuleCondition(RuleCondition ruleCondition)
        {
            if (ruleCondition?.Conditions?.Any() == true)
            {
                foreach (var condition in ruleCondition.Conditions)
                {
                    EventCondition eventCondition = new EventCondition();

                    if (condition.Conditions?.Any() == true)
                    {
                        condition.Conditions.ForEach(v =>
                        {
                            switch (v.MemberName)
                            {
                                case SourceTypeMember:
                                    eventCondition.SourceType = Enum.Parse<SourceType>(v.TargetValue, true);
                                    break;
                                case EventTypeMember:
                                    eventCondition.EventType = Enum.Parse<EventType>(v.TargetValue, true);
                                    break;
                                case EventStateMember:
                                    eventCondition.EventState = Enum.Parse<EventState>(v.TargetValue, true);
                                    break;
                                case SourceId:
                                    eventCondition.SourceId = v.TargetValue;
                                    break;
                                case ExtraDataXml:
                                    eventCondition.ExtraDataXml = v.TargetValue;
                                    break;
                            }

                            if (v.MemberName?.Contains(LPRTypeEvent) == true ||
                                v.MemberName?.Contains(AccessControlTypeEvent) == true)
                            {
                                _partnerDetails.Add(v);
                            }
                        });

                        if (_partnerDetails.Any())
                        {
                            _partnerConfig = new RuleCondition
                            {
                                Operator = condition.Operator,
                                Scope = condition.Scope,
                                Conditions = _partnerDetails,
                            };
                        }

                        // Only the first database status event group is kept, since
                        // GetDatabaseStatusEvent writes one group per database for a single
                        // selected event.
                        if (!(_ruleEventList.Any(s => s.EventType == eventCondition.EventType && eventCondition.EventType == EventType.DatabaseStatusChangedEvent)))
                        {
                            _ruleEventList.Add(eventCondition);
                        }

                        LoadRuleCondition(condition);
                    }
                }
            }
        }

        /// <summary>
        /// Event mode falls back to the first top-level event. Partner mode fills a missing group
        /// or item with the first entry. The offered resources are then reloaded from the matching
        /// helper, and the partner filter and its rows are cleared, so a mode switch drops any
        /// filter.
        /// </summary>
        private void OnIsPartnerAlarmChanged()
        {
            if (!IsPartnerAlarm)
            {
                SelectedEvent = EventList.FirstOrDefault();
            }

            if (IsPartnerAlarm && PartnerResourceGroup == null)
            {
                PartnerResourceGroup = PartnerResourceList.FirstOrDefault();
            }

            if (IsPartnerAlarm && PartnerResourceItem == null)
            {
                PartnerResourceItem = PartnerResourceGroup?.Items?.FirstOrDefault();
            }

            var resources = IsPartnerAlarm
                        ? PartnerEventHelper.GetResourceList(_externalPartnerList, ResourceVmList, PartnerResourceGroup, PartnerResourceItem)
                        : DravavikEventHelper.GetResourceList(_eventService, ResourceVmList, SelectedEvent);

            AlarmResourceVm.LoadResources(resources);

            _partnerConfig.Conditions?.Clear();
            _partnerDetails.Clear();
            AccessRuleConditions.Clear();
        }

        /// <summary>
        /// More than 5 selected resources shows the info dialog and stops before validation.
        /// Otherwise validation and the action command are refreshed. "Any resource" is offered
        /// only when resources exist and the event is not an external event, and it is switched off
        /// when it stops being offered.
        /// </summary>
        private void OnSelectedChange(string o)
        {
            if (o == nameof(AlarmResourceVm))
            {
                if (AlarmResourceVm.SelectedResources.Count > 5)
                {
                    _dialogService.ShowDialog(_infoDialog);
                    return;
                }
            }

            ValidateError();

            ActionConfigCommand?.RaiseCanExecuteChanged();

            IsAnyResourceEnabled = AlarmResourceVm.ResourceList?.Any() == true && SelectedEvent?.EventType != EventType.ExternalEvent;

            if (IsAnyResource && !IsAnyResourceEnabled)
                IsAnyResource = false;
        }

        /// <summary>
        /// For partner alarms, the group title decides the caption and resource keys: "LPR" and
        /// "Access Control" have their own caption, and every other title gets the facial
        /// recognition caption. Once resources are loaded, the item is reset to the group's first
        /// entry, which reloads the offered resources through PartnerResourceItemChanged.
        /// </summary>
        private void PartnerResourceGroupChanged()
        {
            if (IsPartnerAlarm)
            {
                IsLpr = _partnerResourceGroup?.Title == "LPR";
                ConfigBtnHeaderKey = IsLpr ? "lpr_configuration" : "partner_config_title";
                HeaderTextKey = IsLpr ? "lpr_details" : "access_control_details";
                ConfigCaption =  (_partnerResourceGroup?.Title) switch
                {
                    "LPR" => "LPR:",
                    "Access Control" => "Access Control:",
                    _ => "Facial Recognition:",
                };
            }

            if (IsPartnerAlarm && ResourceVmList != null)
            {
                PartnerResourceItem = PartnerResourceGroup?.Items?.FirstOrDefault();
            }

            LPRConfigurationCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reloads the offered resources for the chosen partner item once the resource view models
        /// exist.
        /// </summary>
        private void PartnerResourceItemChanged()
        {
            if (IsPartnerAlarm && ResourceVmList != null)
            {
                var resources = PartnerEventHelper.GetResourceList(_externalPartnerList, ResourceVmList, PartnerResourceGroup, PartnerResourceItem);
                AlarmResourceVm.LoadResources(resources);
            }

            LPRConfigurationCommand?.RaiseCanExecuteChanged();
        }

        private string _headerTextKey;

        public string ConfigBtnHeaderKey
        {
            get => _configBtnHeaderKey;
            set => SetProperty(ref _configBtnHeaderKey, value);
        }

        public string ConfigCaption
        {
            get => _configCaption;
            set => SetProperty(ref _configCaption, value);
        }

        private string _configBtnHeaderKey;

        private string _configCaption;

        /// <summary>
        /// The state argument is not read; the flag follows the license tier alone.
        /// </summary>
        private void ValidateAuthZ(bool state) => IsEnterpriseLicenseApplied = _authZService.LicenseInfo.Tier == LicenseTier.Enterprise;

        /// <summary>
        /// Both modes need a user or role, a resource (or "any resource") and a non-blank name.
        /// Partner alarms also need a filter row, and event alarms a real schedule rather than the
        /// "New Schedule" entry. Expiration, when on, needs at least 90 seconds (0:01:30 passes).
        /// Escalation, when on, needs more than 45 seconds, so 0:00:45 fails and 0:00:46 passes.
        /// </summary>
        private void ValidateError()
        {
            bool isValid;

            if (IsPartnerAlarm)
            {
                bool userOrRole = AlarmUserVm.SelectedUsers?.Any() is true || AlarmRoleVm.SelectedRoleList?.Any() is true;

                bool resource = IsAnyResource || AlarmResourceVm.SelectedResources?.Any() is true;

                isValid = userOrRole && resource && AccessRuleConditions.Any() && !string.IsNullOrWhiteSpace(Name);
            }
            else
            {
                bool userOrRole = AlarmUserVm.SelectedUsers?.Any() is true || AlarmRoleVm.SelectedRoleList?.Any() is true;

                bool resource = IsAnyResource || AlarmResourceVm.SelectedResources?.Any() is true;

                isValid = userOrRole && resource && SelectedSchedule.Id != Guid.Empty.ToString() && !string.IsNullOrWhiteSpace(Name);
            }

            bool isExpirationValid = Expiration ? GetTotalSeconds(Hour, Minute, Sec) >= 90 : true;
            bool isEscalateAlarmValid = EscalateAlarm ? GetTotalSeconds(EscHour, EscMinute, EscSec) > 45 : true;

            isValid = isValid && isExpirationValid && isEscalateAlarmValid;
            SetError(!isValid, false);

            NotifyValidationError();
        }

        /// <summary>
        /// The name error is cleared and set again on each validation, so it disappears as soon as
        /// a name is typed.
        /// </summary>
        private void NotifyValidationError()
        {
            ClearErrors(nameof(Name));

            if (string.IsNullOrWhiteSpace(Name))
            {
                SetErrors(nameof(Name), new[] { "Name can't be empty" });
            }
        }

        /// <summary>
        /// Bulk import rule: the schedule condition and one event group joined by And. "External
        /// Event" (any case) sets the listener source and external event type; other names leave
        /// those targets empty. The trigger resource becomes the SourceId, and the event text is
        /// matched by XPath.
        /// </summary>
        private RuleCondition GetBulkAlarmRuleConditions(string eventName, string eventText,
            string triggerResource)
        {
            bool isExternalEvent = eventName.Equals("External Event", StringComparison.OrdinalIgnoreCase);
            var condition = new RuleCondition
            {
                Operator = Operator.And,
                Scope = Scope.CompoundLogic,
                Conditions =
                [
                    GetScheduleConditions()
                ]
            };
            var testCondition = new RuleCondition
            {
                Operator = Operator.And,
                Scope = Scope.EventCondition,
                Conditions =
                [
                    new()
                    {
                        MemberName = SourceTypeMember,
                        Operator = Operator.Equal,
                        TargetValue = isExternalEvent ? "ExternalEventListener" : string.Empty
                    },
                    new()
                    {
                        MemberName = EventTypeMember,
                        Operator = Operator.Equal,
                        TargetValue = isExternalEvent ? "ExternalEvent" : string.Empty
                    },
                    new()
                    {
                        MemberName = EventStateMember,
                        Operator = Operator.Equal,
                        TargetValue = "On"
                    },
                    new()
                    {
                        MemberName = SourceId,
                        Operator = Operator.Equal,
                        TargetValue = triggerResource
                    },
                    new()
                    {
                        MemberName = ExtraDataXml,
                        Operator = Operator.XPath,
                        TargetValue = GetTargetValue(eventText,"XPath")
                    }
                ]
            };

            condition.Conditions.Add(testCondition);

            return condition;
        }
        
        
    }
}

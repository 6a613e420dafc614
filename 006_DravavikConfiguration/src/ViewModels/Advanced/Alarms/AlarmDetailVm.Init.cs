/*
 * Constructs the alarm detail pane. It stores the services, seeds empty state and builds the
 * nested pick lists and dialogs, then subscribes to the services' streams and finally runs
 * LoadModels. The resource, role and user lists report toggles through the shared
 * OnSelectedChanged command, and changes to AccessRuleConditions go to
 * AccessRuleConditions_CollectionChanged. The schedule dialog hosts a ScheduleVm whose OK runs
 * AddNewScheduleCommand, and the info dialog shows a localized limit-reached alert. All stream
 * subscriptions live in _disposables, so disposing it ends them together.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Resources.Schedules;
using RuleCondition = Dravavik.Common.Models.Alarms.RuleCondition;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    public partial class AlarmDetailVm
    {
        /// <summary>
        /// Builds the pane's pick lists and dialogs, and keeps the resources, schedules, monitors and partners
        /// it offers up to date from the services' streams.
        /// </summary>
        internal AlarmDetailVm(IRulesService rulesService, IScheduleService scheduleService, IEventService eventService,
            IResourceService resourceService, IGenericService genericService, IProcedureService procedureService,
            IUserManagementService userManagementService, IDialogService dialogService)
        {
            _rulesService = rulesService;
            _scheduleService = scheduleService;
            _eventService = eventService;
            _resourceService = resourceService;
            _genericService = genericService;
            _procedureService = procedureService;
            _userManagementService = userManagementService;
            _dialogService = dialogService;
            // Collections start empty, so code that reads them before any data arrives finds
            // nothing to enumerate.
            _partnerDetails = [];
            _ruleEventList = [];
            _rulePayloadModel = new RulePayloadModel();
            _partnerConfig = new RuleCondition();
            _eventFlatList = [];
            _groupItems = [];
            // Validation and the saved condition read SelectedSchedule before a first alarm has chosen one: it
            // starts as the "New Schedule" entry (empty id) that InitModel appends, which validation rejects.
            _selectedSchedule = new ItemVm { Id = Guid.Empty.ToString(), Name = "New Schedule" };
            TrackErrors = true;

            // The three pick lists share one OnSelectedChanged command; the role and user lists
            // come from AlarmSelectionVm, which passes its type name so the handler can tell which
            // list changed.
            AlarmResourceVm = new AlarmResourceVm { OnSelectedChanged = OnSelectedChanged };
            AlarmRoleVm = new AlarmRoleVm { OnSelectedChanged = OnSelectedChanged };
            AlarmUserVm = new AlarmUserVm { OnSelectedChanged = OnSelectedChanged };
            AlarmProcedureVm = new AlarmProcedureVm();
            AlarmRelatedResourceVm = new AlarmRelatedResourceVm();
            // Start and end action lists begin empty.
            OnOffActionVm = new OnOffActionVm { ActionOn = [], ActionOff = [] };
            AccessRuleConditions = [];
            // Adding or removing a partner condition runs the handler.
            AccessRuleConditions.CollectionChanged += AccessRuleConditions_CollectionChanged;
            PartnerResourceList = PartnerEventHelper.GetIpEventGroupList(_authZService);

            // The new-schedule dialog saves through AddNewScheduleCommand and closes through
            // CancelDialogCommand.
            ScheduleConfigDialogVm = new ScheduleVm(null, scheduleService, dialogService);
            _scheduleDialog = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 900,
                Height = 650,
                ShowHeader = true,
                Content = ScheduleConfigDialogVm,
                CancelCommand = CancelDialogCommand,
                Header = "create_new_schedule",
                OkCommand = AddNewScheduleCommand,
                OkCaptionKey = "_save_"
            };
            // Both OK and cancel of the info dialog run DialogOKCommand, and its action buttons
            // are hidden.
            _infoDialog = new DialogVm
            {
                Margin = new Thickness(0, 50, 0, 0),
                Width = 400,
                Height = 200,
                ShowHeader = true,
                Content = new AlertVm
                {
                    Content = _localeService.GetLocaleString("maximum_limit_reached_message"),
                    IsCancelVisible = false
                },
                OkCommand = DialogOKCommand,
                CancelCommand = DialogOKCommand,
                Header = _localeService.GetLocaleString("maximum_limit_reached"),
                ShowActionButtons = false
            };

            // Each subscription replaces the stored list with the stream's latest value; disposing
            // _disposables ends them all.
            _disposables = new CompositeDisposable
            {
                eventService.ResourceStream.Subscribe(v => ResourceVmList = v),
                scheduleService.SchedulesStream.Subscribe(v => ScheduleList = v),
                resourceService.ResourceStream.Subscribe(v =>
                    _monitorList = v?.Where(m => m.ResourceType == ResourceType.Monitor).ToList()),
                resourceService.ExternalPartnersStream.Subscribe(v => _externalPartnerList = v),
                resourceService.VaxPartnerUsersStream.Subscribe(v => _vaxPartnerUsers = v),
                // A reset session (false) carries no licence to check.
                _authZService.UpdateStream.Where(v => v).Subscribe(ValidateAuthZ)
            };
            // Runs once all subscriptions are in place.
            LoadModels();
        }
    }
}

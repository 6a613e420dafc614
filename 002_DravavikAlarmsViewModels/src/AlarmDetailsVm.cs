/*
 * Backs an alarm details view. Init stores the alarm and any saved screen choice, and Refresh then
 * waits for the first non-empty resource stream. From it, it builds a Triggered/Related resource
 * tree, renders up to two floating players and loads the alarm's procedure actions. Actions are
 * revealed as a chain. Each acknowledgement, coming from the comment dialog or from a
 * GeneralDataChanged notification, marks an action, may reveal the next one and may enable
 * closing. CanCloseAlarm, IsAssigneeCurrentUser and the shown actions decide CloseAlarmCommand,
 * whose dialog posts a Closed action. A paged alarm history and audit entries complete it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Prism.Commands;
using Dravavik.Common.Constants;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Enums;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Action = Dravavik.Common.Models.Action;

namespace Dravavik.Alarms.ViewModels;

/// <summary>
/// Init must run before Refresh, the commands or ShowAlarmHistory, because those paths read
/// AlarmHistory. Most async void handlers here catch their exceptions, so a failure usually shows
/// only as the view not changing.
/// </summary>
public class AlarmDetailsVm : LocaleVm
{
    /// <summary>
    /// Sent as the HandleDescription of the close action posted in _closeAlarmVm_OnAck.
    /// </summary>
    public const string AlarmHandleText = "Alarm Handle";

    /// <summary>
    /// Reused dialog for acknowledgement comments. ExecuteOpenCommentCommand replaces its Content
    /// with a fresh ProcAcknowledgeVm each time it shows it.
    /// </summary>
    private readonly DialogVm _dialogVm;
    /// <summary>
    /// Dialog that always hosts the single _closeAlarmVm. ShowCloseAlarmVm rewrites its header with
    /// the alarm id before each showing.
    /// </summary>
    private readonly DialogVm _closeAlarmDialogVm;

    /// <summary>
    /// The action being acknowledged. ExecuteOpenCommentCommand sets it and Vm_OnAck reads it for
    /// ProcedureActionID, so the two must run in that order.
    /// </summary>
    private AlarmActionVm _alarmActionVm;
    /// <summary>
    /// Procedure resources taken from the resource stream. It stays null until GetProcedureDetails'
    /// subscription fires, and Vm_OnAck checks it to choose between a full reload and a recheck of
    /// acknowledgements.
    /// </summary>
    private List<ResourceModel> _procedureModels;
    /// <summary>
    /// Acknowledged actions, kept unique by Id. SetActionStatus compares this list with the
    /// mandatory actions to decide whether closing is allowed.
    /// </summary>
    private readonly List<AlarmActionVm> _ackAlarmActionVms = [];
    /// <summary>
    /// Both screens start with a FloatingResourceVm built from null, so bindings and the player
    /// calls have an object before anything is rendered.
    /// </summary>
    private FloatingResourceVm _floatingResourceVmScreen1 = new(null);
    private FloatingResourceVm _floatingResourceVmScreen2 = new(null);
    private readonly IResourceService _resourceService;
    private readonly IAlarmService _alarmService;
    /// <summary>
    /// Every non-deleted action of the alarm's procedure, in order. ProcessActionChain walks this
    /// list, while AlarmActionCollection holds only the actions revealed so far.
    /// </summary>
    private List<AlarmActionVm> _alarmActionVms;
    private readonly CloseAlarmVm _closeAlarmVm;
    /// <summary>
    /// Built by LoadUserAccounts. Its Id is compared with AlarmHistory.AssignToUserID, and its name
    /// and Id are sent with every action this view posts.
    /// </summary>
    private UserAccount _currentUser;
    /// <summary>
    /// Optional saved screen assignment passed to Init. CreateResourceTree uses it once in place of
    /// the default choices and then clears it.
    /// </summary>
    private AlarmDetailState _alarmDetailState;

    private readonly ISystemLogger _logger;
    internal IAuditLogger _auditLogger;
    /// <summary>
    /// Hooks the close dialog's OnAck before that dialog can be shown. It subscribes to
    /// notifications and then builds both dialogs. The lazily created CloseCommentCommand is shared
    /// by both dialogs as their cancel action.
    /// </summary>
    public AlarmDetailsVm(INotificationService notificationService, IAlarmService alarmService, IResourceService resourceService, IAuthZService authZService)
    {
        _resourceService = resourceService;
        _alarmService = alarmService;
        _notificationService = notificationService;
        _authZService = authZService;
        _logger = _loggerFactory.GetSystemLogger(Dravavik.Common.Modules.AlarmsModule);
        _closeAlarmVm = new CloseAlarmVm();
        _closeAlarmVm.OnAck += _closeAlarmVm_OnAck;
        // Falls back to the Prism container when the locale service field is still null, so locale
        // lookups in SetAlarmAdditionalInfo have a service.
        if (_localeService is null)
        {
            _localeService = Prism.Ioc.ContainerLocator.Container.Resolve<ILocaleService>();
        }

        RegisterNotifications();
        // The header starts hidden. ExecuteOpenCommentCommand turns it on when it places the
        // acknowledgement content.
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 500,
            Height = 280,
            ShowHeader = false,
            Header = "Acknowledgement To Procedure",
            CancelCommand = CloseCommentCommand
        };

        _closeAlarmDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 600,
            Height = 400,
            ShowHeader = true,
            Content = _closeAlarmVm,
            CancelCommand = CloseCommentCommand
        };
        SubscribeLocaleChange();
    }

    private void RegisterNotifications()
    {
        // Only New GeneralDataChanged events that carry extra data pass. The value under the
        // Object key goes to NotificationReceived, which filters further by message name and alarm
        // id.
        _notificationService.Subscribe(EventType.GeneralDataChanged, true)
            .Where(v => v.Operation == EventOperation.New && v.ExtraData != null)
            .Select(v => v.GetKeyValue("Object"))
            .Subscribe(NotificationReceived);
    }

    /// <summary>
    /// The user account must exist before Refresh compares it with the assignee. Additional info is
    /// requested only when some extra-data entry is a partner alarm, and it runs in the background,
    /// so it may arrive after Refresh has started.
    /// </summary>
    public void Init(AlarmHistory alarmHistory, AlarmDetailState alarmDetailState)
    {
        AlarmHistory = alarmHistory;
        _alarmDetailState = alarmDetailState;

        LoadUserAccounts();
        if (AlarmHistory?.AlarmExtraData != null && AlarmHistory.AlarmExtraData.Any(v => v.IsPartnerAlarm))
        {
            GetAdditionalInfo();
        }
        Refresh();

    }

    /// <summary>
    /// Starts the background resource and procedure load, then sets IsAssigneeCurrentUser at once.
    /// With no current user the comparison is null against AssignToUserID, so it is true only when
    /// that is also null.
    /// </summary>
    public void Refresh()
    {
        GetProcedureDetails();
        IsAssigneeCurrentUser = _currentUser?.Id == AlarmHistory.AssignToUserID;
    }

    public AlarmHistory AlarmHistory { get; set; }

    /// <summary>
    /// Page sizes offered to the view. The default _rowsToFetch of 20 is one of them.
    /// </summary>
    public int[] RowsToFetchList { get; } = [10, 20, 30];

    private int _rowsToFetch = 20;

    /// <summary>
    /// Rows in the current page. Each successful history fetch overwrites it with the page's item
    /// count.
    /// </summary>
    private int _rowCount = 20;

    /// <summary>
    /// Screen targets for RenderControl. The setters raise change notification, so a replaced
    /// screen object is picked up by bindings.
    /// </summary>
    public FloatingResourceVm FloatingResourceVmScreen1
    {
        get => _floatingResourceVmScreen1;
        set => SetProperty(ref _floatingResourceVmScreen1, value);
    }

    public FloatingResourceVm FloatingResourceVmScreen2
    {
        get => _floatingResourceVmScreen2;
        set => SetProperty(ref _floatingResourceVmScreen2, value);
    }

    private string _closeAlarmHelpText = "The Close button will only get enabled for alarms handled by this user. It is only possible to close one alarm at a time. When multiple alarms are selected, the one in focus will be the one closed.";
    public string CloseAlarmHelpText
    {
        get => _closeAlarmHelpText;
        set => SetProperty(ref _closeAlarmHelpText, value);
    }

    private bool _canCloseAlarm;
    /// <summary>
    /// Becomes true when every mandatory action is acknowledged, when there are no acknowledgements
    /// and no mandatory actions, or when the alarm has no procedure id. The setter requeries
    /// CloseAlarmCommand because its CanExecute reads this value.
    /// </summary>
    public bool CanCloseAlarm
    {
        get => _canCloseAlarm;
        set
        {
            SetProperty(ref _canCloseAlarm, value);
            CloseAlarmCommand.RaiseCanExecuteChanged();
        }
    }

    private bool _isAssigneeCurrentUser;

    /// <summary>
    /// True when the logged-in user is the alarm's assignee. Both assignee-based paths in
    /// CanExecuteShowCloseAlarmVm require it, so the setter requeries the command.
    /// </summary>
    public bool IsAssigneeCurrentUser
    {
        get => _isAssigneeCurrentUser;
        set
        {
            SetProperty(ref _isAssigneeCurrentUser, value);
            CloseAlarmCommand.RaiseCanExecuteChanged();
        }
    }

    private Dictionary<string, List<ResourceVm>> _resources;

    /// <summary>
    /// Panel tree keyed Triggered and Related. The Triggered entry is always added, and its list is
    /// null when no lookup found the source.
    /// </summary>
    public Dictionary<string, List<ResourceVm>> Resources
    {
        get => _resources;
        set => SetProperty(ref _resources, value);
    }

    private bool _showDescriptionBox;
    public bool ShowDescriptionBox
    {
        get => _showDescriptionBox;
        set => SetProperty(ref _showDescriptionBox, value);
    }

    private string _comment;

    public string Comment
    {
        get => _comment;
        set => SetProperty(ref _comment, value);
    }

    private string _actionName;
    public string ActionName
    {
        get => _actionName;
        set => SetProperty(ref _actionName, value);
    }

    private string _fileDisplayName;
    public string FileDisplayName
    {
        get => _fileDisplayName;
        set => SetProperty(ref _fileDisplayName, value);
    }

    private bool _isAlarmHistoryVisible;

    public bool IsAlarmHistoryVisible
    {
        get => _isAlarmHistoryVisible;
        set => SetProperty(ref _isAlarmHistoryVisible, value);
    }

    private int _currentPage;
    public int CurrentPage
    {
        get => _currentPage;
        set => SetProperty(ref _currentPage, value);
    }

    /// <summary>
    /// A new page size restarts at page 1. It reloads history on a thread-pool task without
    /// awaiting it, so the setter returns before the new rows arrive.
    /// </summary>
    public int RowsToFetch
    {
        get => _rowsToFetch;
        set
        {
            SetProperty(ref _rowsToFetch, value);
            CurrentPage = 1;
            Task.Run(async () => await ShowAlarmHistory());
        }
    }



    public int RowCount
    {
        get => _rowCount;
        set => SetProperty(ref _rowCount, value);
    }

    private int _totalPages;
    /// <summary>
    /// Taken from the first returned row's TotalPageCount. The Next and Last commands observe it.
    /// </summary>
    public int TotalPages
    {
        get => _totalPages;
        set => SetProperty(ref _totalPages, value);
    }

    private AlarmAdditionalInfo _alarmAdditionalInfo;

    /// <summary>
    /// Setting this derives labels and image URLs at once through SetAlarmAdditionalInfo.
    /// GetAdditionalInfo assigns it from a thread-pool task, so that derivation runs off the UI
    /// thread.
    /// </summary>
    public AlarmAdditionalInfo AlarmAdditionalInfo
    {
        get => _alarmAdditionalInfo;
        set
        {
            SetProperty(ref _alarmAdditionalInfo, value);
            SetAlarmAdditionalInfo();
        }
    }

    private ObservableCollection<AlarmHistoryPayloads> _alarmHistoryPayloads;
    public ObservableCollection<AlarmHistoryPayloads> AlarmHistoryPayloads
    {
        get => _alarmHistoryPayloads;
        set => SetProperty(ref _alarmHistoryPayloads, value);
    }

    /// <summary>
    /// Actions revealed to the user. Only AddToAlarmCollection adds to it, skipping Ids already
    /// present, and ResetProcedure clears it on the dispatcher.
    /// </summary>
    private ObservableCollection<AlarmActionVm> _alarmActionCollection = [];



    public ObservableCollection<AlarmActionVm> AlarmActionCollection
    {
        get => _alarmActionCollection;
        set => SetProperty(ref _alarmActionCollection, value);
    }


    /// <summary>
    /// Raised with the alarm id after the service reports a successful close.
    /// </summary>
    public event Action<int> OnAlarmAction;

    private DelegateCommand<AlarmActionVm> _downloadProcedureCommand;
    public DelegateCommand<AlarmActionVm> DownloadProcedureCommand => _downloadProcedureCommand ??= new DelegateCommand<AlarmActionVm>(DownloadProcedure);

    private DelegateCommand _closeAlarmHistoryCommand;
    public DelegateCommand CloseAlarmHistoryCommand => _closeAlarmHistoryCommand ??= new DelegateCommand(CloseAlarmHistory);

    private DelegateCommand _closeAlarmCommand;
    /// <summary>
    /// CanExecute comes from CanExecuteShowCloseAlarmVm and observes no properties. The setters and
    /// acknowledgement paths it depends on call RaiseCanExecuteChanged themselves.
    /// </summary>
    public DelegateCommand CloseAlarmCommand => _closeAlarmCommand ??= new DelegateCommand(ShowCloseAlarmVm, CanExecuteShowCloseAlarmVm);

    private DelegateCommand<AlarmActionVm> _openCommentCommand;
    public DelegateCommand<AlarmActionVm> OpenCommentCommand => _openCommentCommand ??= new DelegateCommand<AlarmActionVm>(ExecuteOpenCommentCommand);

    private DelegateCommand _closeCommentCommand;
    public DelegateCommand CloseCommentCommand => _closeCommentCommand ??= new DelegateCommand(ExecuteCloseCommentCommand);

    private DelegateCommand<DraggableResource> _changeResourceCommand;
    public DelegateCommand<DraggableResource> ChangeResourceCommand => _changeResourceCommand ??= new DelegateCommand<DraggableResource>(ExecuteChangeResource, CanExecuteChangeResource);

    private DelegateCommand _firstPage;
    /// <summary>
    /// The paging commands re-evaluate when CurrentPage, and for Next and Last also TotalPages,
    /// raises change notification. Example: with CurrentPage 3 and TotalPages 3, Next and Last
    /// disable while First and Previous stay enabled.
    /// </summary>
    public DelegateCommand FirstPageCommand => _firstPage ??= new DelegateCommand(ExecuteFirstPageCommand, () => CurrentPage != 1).ObservesProperty(() => CurrentPage);

    private DelegateCommand _previousPage;
    public DelegateCommand PreviousPageCommand => _previousPage ??= new DelegateCommand(ExecutePreviousPageCommand, () => CurrentPage > 1).ObservesProperty(() => CurrentPage);

    private DelegateCommand _nextPage;
    public DelegateCommand NextPageCommand => _nextPage ??= new DelegateCommand(ExecuteNextPageCommand, () => CurrentPage < TotalPages).ObservesProperty(() => CurrentPage).ObservesProperty(() => TotalPages);

    private DelegateCommand _lastPage;
    public DelegateCommand LastPageCommand => _lastPage ??= new DelegateCommand(ExecuteLastPageCommand, () => CurrentPage != TotalPages).ObservesProperty(() => CurrentPage).ObservesProperty(() => TotalPages);

    private DelegateCommand<int?> _gotoPage;
    /// <summary>
    /// No CanExecute. The handler ignores a null page number and uses any other value as given.
    /// </summary>
    public DelegateCommand<int?> GotoPageCommand => _gotoPage ??= new DelegateCommand<int?>(ExecuteGotoPageCommand);
    /// <summary>
    /// A null parameter gives false, because both pattern tests fail on null. Config resources are
    /// excluded even when they are one of the four accepted view model kinds.
    /// </summary>
    private bool CanExecuteChangeResource(DraggableResource parameter)
    {
        return parameter?.MonitoringResource is not IConfigResource && parameter?.MonitoringResource is BrowserResourceVm or VideoResourceVm or AudioResourceVm or MapResourceVm;
    }

    /// <summary>
    /// MetaInfo equal to the string "1" targets screen 1; any other value, including null, targets
    /// screen 2. The screen is reset first, so a dropped object that is not a ResourceVm leaves it
    /// empty.
    /// </summary>
    private void ExecuteChangeResource(DraggableResource parameter)
    {
        if (parameter.MetaInfo is string tempString && tempString == "1")
        {
            FloatingResourceVmScreen1.Reset();
            RenderControl((parameter.MonitoringResource as ResourceVm)?.ResourceModel,
                FloatingResourceVmScreen1);
        }
        else
        {
            FloatingResourceVmScreen2.Reset();
            RenderControl((parameter.MonitoringResource as ResourceVm)?.ResourceModel,
                FloatingResourceVmScreen2);
        }
    }

    /// <summary>
    /// Runs after every render and recomputes both screens, not only the one just changed. Any
    /// occupied screen also gets its close icon.
    /// </summary>
    private void SetUserInteraction()
    {
        if (FloatingResourceVmScreen1.ResourceVm != null)
        {
            FloatingResourceVmScreen1.ResourceVm.AllowUserInteraction =
                IsUserInteractionAllowed(FloatingResourceVmScreen1.ResourceVm);
            FloatingResourceVmScreen1.CanShowCloseIcon = true;
        }

        if (FloatingResourceVmScreen2.ResourceVm != null)
        {
            FloatingResourceVmScreen2.ResourceVm.AllowUserInteraction =
                IsUserInteractionAllowed(FloatingResourceVmScreen2.ResourceVm);
            FloatingResourceVmScreen2.CanShowCloseIcon = true;
        }
    }

    /// <summary>
    /// A ResourceVm with a model allows interaction only for dome, fixed, external camera or fixed
    /// audio output types. Objects that are not ResourceVm, or have a null model, are allowed. An
    /// exception is logged and counts as not allowed.
    /// </summary>
    private bool IsUserInteractionAllowed(IMonitoringResource res)
    {
        try
        {
            if (res is ResourceVm
                {
                    ResourceModel: not null
                } resourceVm)
            {
                var resType = resourceVm.ResourceModel.ResourceType;
                if (resType
                    is ResourceType.DomeCamera
                    or ResourceType.FixedAudioOutputDevice
                    or ResourceType.Camera
                    or ResourceType.ExternalCamera)
                {
                    return true;
                }

                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error("Crash case...", ex);
            return false;
        }
    }





    /// <summary>
    /// Posts one Closed action in the current user's name, with the dialog text as comment and the
    /// time in UTC. The dialog is dismissed whatever the result, but only success raises
    /// OnAlarmAction and writes the audit entry. Cancellation is swallowed.
    /// </summary>
    private async void _closeAlarmVm_OnAck(object sender, string e)
    {
        try
        {
            var actionCommand = new AssignToQuery
            {
                AlarmID = AlarmHistory.AlarmID,
                AlarmStatusID = (int)AlarmStatus.Closed,
                AssignToUserID = _currentUser.Id,
                AssignToUserName = _currentUser.Credentials.Username,
                Comments = e,
                HandleDescription = AlarmHandleText,
                HandleDateTime = DateTime.Now.ToUniversalTime(),
                AlarmActionID = (int)AlarmActionEvent.AckClosed
            };

            var result = await _alarmService.ExecuteAlarmAction([actionCommand]);
            ExecuteCloseCommentCommand();


            if (result)
            {
                OnAlarmAction?.Invoke(actionCommand.AlarmID);
                await _auditLogger.Log("Alarm_Close", "Alarm", "Close", $"User close alarm {actionCommand.AlarmID}");
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            //Cancelled by user
        }
    }

    /// <summary>
    /// When a comment is mandatory, a new ProcAcknowledgeVm is shown in the shared dialog and its
    /// OnAck continues in Vm_OnAck. Otherwise Vm_OnAck runs at once with an empty comment. Each
    /// opening subscribes a fresh view model, so no handler builds up on one instance.
    /// </summary>
    private void ExecuteOpenCommentCommand(AlarmActionVm alarmActionVm)
    {
        _alarmActionVm = alarmActionVm;
        if (_alarmActionVm.IsCommentMandatory)
        {
            var procAcknowledgeVm = new ProcAcknowledgeVm();
            procAcknowledgeVm.OnAck += Vm_OnAck;
            _dialogVm.Content = procAcknowledgeVm;
            _dialogVm.ShowHeader = true;

            ShowDialog(_dialogVm);
        }
        else
        {
            Vm_OnAck(null, string.Empty);
        }
    }

    /// <summary>
    /// Builds a minimal account from the auth service: the upper-cased user name and the user id.
    /// </summary>
    private void LoadUserAccounts()
    {
        _currentUser = new UserAccount()
        {
            Credentials = new() { Username = _authService.Username.ToUpper() },
            Id = _authService.LoginResponse.User.UserId
        };
    }

    /// <summary>
    /// Posts a ProceduralAck that moves the alarm to in progress, using the comment as both
    /// Comments and HandleDescription. On success it loads procedures if the stream has not
    /// delivered yet, or otherwise rechecks acknowledgements, then requeries the close command. The
    /// finally block restores the players on every path.
    /// </summary>
    private async void Vm_OnAck(object sender, string e)
    {
        try
        {
            // Without a pending action or a user, nothing is posted. The dialog is hidden and
            // finally still shows the players.
            if (_alarmActionVm == null || _currentUser == null)
            {
                HideDialog();
                return;
            }
            var actionCommand = new AssignToQuery
            {
                AlarmID = AlarmHistory.AlarmID,
                AlarmStatusID = (int)AlarmStatus.AlarmInProgress,
                AlarmActionID = (int)AlarmActionEvent.ProceduralAck,
                Comments = e,
                HandleDateTime = DateTime.Now.ToUniversalTime(),
                HandleDescription = e,
                AssignToUserID = _currentUser.Id,
                AssignToUserName = _currentUser.Credentials.Username,
                ProcedureActionID = _alarmActionVm.Id,
                ProcedureID = AlarmHistory.ProcedureID
            };

            var result = await _alarmService.ExecuteAlarmAction([actionCommand]);
            if (result)
            {
                if (_procedureModels == null)
                {
                    // GetProcedureDetails is not awaited and runs ProcessProc itself after
                    // loading, so this branch does not call it.
                    GetProcedureDetails();
                }
                else
                {
                    await ProcessProc();
                    HideDialog();
                }

                CloseAlarmCommand.RaiseCanExecuteChanged();
            }

            HideDialog();
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            //Task Cancelled
        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            ShowPlayers();
        }
    }

    /// <summary>
    /// HidePlayers and ShowPlayers toggle IsHidden together with both floating players.
    /// ShowCloseAlarmVm hides them before its dialog, and the comment and close paths show them
    /// again.
    /// </summary>
    public void HidePlayers()
    {
        IsHidden = true;
        FloatingResourceVmScreen1?.HidePlayer();
        FloatingResourceVmScreen2?.HidePlayer();
    }
    public void ShowPlayers()
    {
        IsHidden = false;
        FloatingResourceVmScreen1?.ShowPlayer();
        FloatingResourceVmScreen2?.ShowPlayer();
    }
    /// <summary>
    /// Shared cancel for both dialogs and the last step of the close flow. It resets the pending
    /// action, hides the dialog and restores the players.
    /// </summary>
    private void ExecuteCloseCommentCommand()
    {
        ResetAlarmAction();
        HideDialog();
        ShowPlayers();
    }

    public void ResetAlarmAction()
    {
        _alarmActionVm?.Reset();
    }

    /// <summary>
    /// Resolves the alarm source into the Triggered entry. It tries the given resources by Id
    /// string, then the external-event, partner and NVR helpers, and stores a null list if none
    /// matches. A streamed triggered resource goes to screen 1. Related resources fill the screens
    /// still free: screen 2 when screen 1 is taken; otherwise screen 1, plus screen 2 when there
    /// are at least two.
    /// </summary>
    private void CreateResourceTree(List<ResourceModel> resources)
    {
        var isChanged = false;

        var treeVms = new Dictionary<string, List<ResourceVm>>();
        var triggered =
            resources.FirstOrDefault(r => r.Id.ToString() == AlarmHistory
                .SourceID);
        if (triggered != null)
        {
            var triggeredVm = triggered.GetResourceVm(null, true);
            treeVms.Add("Triggered", [triggeredVm]);

            // A streamless trigger does not occupy screen 1, which leaves it for the first related
            // resource.
            if (!triggeredVm.ResourceModel.IsStreamless())
            {
                if (_alarmDetailState != null)
                {
                    // With saved state, screen 1 shows the saved model instead of the trigger. If
                    // that saved model is null, the screen stays empty but isChanged is still set.
                    RenderControl(_alarmDetailState.ResourceModelScreen1, FloatingResourceVmScreen1);
                    isChanged = true;
                }
                else
                {
                    RenderControl(triggeredVm.GetAssociatedResource(), FloatingResourceVmScreen1);
                    isChanged = true;
                }
            }
        }
        else if (AlarmHistory.EventTypeName == "External Events")
        {
            // Alarms whose event type name is External Events use the helper's resource for
            // SourceID, added as the helper returns it.
            var resourceVm = ResourceHelper.GetExternalEventResourceVm(AlarmHistory.SourceID);
            treeVms.Add("Triggered", [resourceVm]);
        }
        else
        {
            var resourceVm = ResourceHelper.GetPartnerResourceVm(AlarmHistory.SourceID);
            if (resourceVm != null)
            {
                treeVms.Add("Triggered", [resourceVm]);
            }
            else
            {
                var nvrResourceVm = ResourceHelper.GetNvrResourceVm(AlarmHistory.SourceID);
                if (nvrResourceVm != null)
                {
                    treeVms.Add("Triggered", [nvrResourceVm]);
                }
                else
                {
                    treeVms.Add("Triggered", null);
                }
            }
        }

        var vms = new List<ResourceVm>();
        // Related ids from all extra-data entries are matched to resources by Id string. Unknown
        // ids are dropped and repeated ids are kept.
        AlarmHistory.AlarmExtraData.SelectMany(v => v.RelatedResources)
            .Select(r =>
            {
                var model = resources.FirstOrDefault(re => re.Id.ToString() == r);
                return model?.GetResourceVm(_logger, true);
            })
            .Where(v => v != null)
            .ToList()
            .ForEach(vms.Add);
        treeVms.Add("Related", vms);

        if (vms.Any())
        {
            if (!isChanged)
            {
                RenderControl(_alarmDetailState != null ? _alarmDetailState.ResourceModelScreen1 : vms.FirstOrDefault()?.GetAssociatedResource(), FloatingResourceVmScreen1);
            }
            else
            {
                RenderControl(_alarmDetailState != null ? _alarmDetailState.ResourceModelScreen2 : vms.FirstOrDefault()?.GetAssociatedResource(), FloatingResourceVmScreen2);
            }

            // Example: two related resources and a non-streamed trigger put the first on screen 1
            // and the second on screen 2. With a streamed trigger, only the first related resource
            // is used, on screen 2.
            if (vms.Count > 1 && !isChanged)
            {
                RenderControl(_alarmDetailState != null ? _alarmDetailState.ResourceModelScreen2 : vms.ElementAtOrDefault(1)?.GetAssociatedResource(), FloatingResourceVmScreen2);
            }

        }

        // Saved state is applied once. Clearing it makes a later Refresh choose screens from the
        // alarm again.
        _alarmDetailState = null;
        Resources = treeVms;
    }

    /// <summary>
    /// Only screens holding a VideoResourceVm react; other resource kinds ignore activation
    /// changes.
    /// </summary>
    public void ChangePlayerState(bool isActivated)
    {
        ChangeFloatingPlayerState(FloatingResourceVmScreen1, isActivated);
        ChangeFloatingPlayerState(FloatingResourceVmScreen2, isActivated);
    }

    private void ChangeFloatingPlayerState(FloatingResourceVm floatingResourceVm, bool isActivated)
    {
        if (floatingResourceVm?.ResourceVm is VideoResourceVm videoResourceVm)
        {
            videoResourceVm.ChangePlayerState(isActivated);
        }
    }

    /// <summary>
    /// Builds a view model for the model and prepares it by kind. If video or audio setup returns
    /// false, the screen is left unchanged. Maps hide their player overlay and view options, and
    /// other kinds are simply activated. Only after that is the view model placed on the screen and
    /// the interaction rules reapplied.
    /// </summary>
    private async void RenderControl(ResourceModel sourceModel, FloatingResourceVm floatingResourceVm)
    {
        try
        {
            if (sourceModel != null)
            {
                var resVm = sourceModel.GetResourceVm(_logger);
                switch (resVm)
                {
                    case VideoResourceVm video:
                        if (!await ShowPlayerWithPlayback(video))
                        {
                            return;
                        }

                        resVm.Activate();
                        break;
                    case AudioResourceVm audio:
                        if (!await ShowAudioPlayerWithPlayback(audio))
                        {
                            return;
                        }

                        resVm.Activate();
                        break;
                    case MapResourceVm map:
                        map.ShowPlayerOnMap = false;
                        map.CanShowViewOption = false;
                        resVm.Activate();
                        break;
                    default:
                        resVm.Activate();
                        break;
                }

                floatingResourceVm.ResourceVm = resVm;
                SetUserInteraction();
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            //Task Cancelled
        }
    }

    /// <summary>
    /// Removes camera commands from the player. If the first extra-data entry asks for playback, it
    /// starts PreAlarmPlayback seconds before the alarm start: a start of 10:00:30 with 20 gives
    /// 10:00:10. Without a playback model, a Camera-type resource returns false and is not shown,
    /// while other types switch to live-recording mode. Cancellation also returns false.
    /// </summary>
    private async Task<bool> ShowPlayerWithPlayback(VideoResourceVm vidResVm)
    {
        try
        {
            var resModel = vidResVm.ResourceModel;
            var resType = resModel.ResourceType;
            vidResVm.CanTogglePlaybackMode = false;
            vidResVm.CanShowCameraOptions = false;
            vidResVm.CanShowCameraOptions = false;
            vidResVm.CanShowCamera360Commands = false;
            vidResVm.Camera360DisplayViewCommand = null;
            vidResVm.Camera360PresetsCommand = null;
            vidResVm.PtzZoomInCommand = null;
            vidResVm.PtzZoomOutCommand = null;
            vidResVm.PtzPresetsCommand = null;
            vidResVm.ShowSearchButtonsCommand = null;
            vidResVm.ShowMasksCommand = null;
            vidResVm.PlaybackModeCommand = null;
            vidResVm.ShowVideoInfoCommand = null;
            // An empty AlarmExtraData list counts as no playback mode.
            if (AlarmHistory?.AlarmExtraData.FirstOrDefault()?.VideoMode == VideoModeType.PLAYBACK)
            {
                var startDateTime = AlarmHistory.AlarmStartDate;
                // Reads the same first entry that the check above used; a missing value counts as
                // zero seconds.
                var preAlarmPlayback = AlarmHistory?.AlarmExtraData[0]?.PreAlarmPlayback ?? 0;
                var playbackModel =
                    await vidResVm.ConfigureModelForRecording(startDateTime.AddSeconds(-preAlarmPlayback), true);
                if (playbackModel != null)
                {
                    // Playback runs at normal speed, not live, with search disabled. Masks are
                    // shown only when the resource model has at least one.
                    vidResVm.SuppressVisitor = true;
                    vidResVm.UIModel = playbackModel;
                    vidResVm.AllowSearch = false;
                    vidResVm.ShowSearchButtonsCommand = null;
                    vidResVm.ShowMask = resModel.Masks?.Any() ?? false;
                    vidResVm.PlayerSpeed = 1;
                    vidResVm.IsLive = false;

                    vidResVm.CanShowCameraOptions = false;

                    await vidResVm.ApplyBookmark(playbackModel);

                    return true;
                }
            }

            if (resType == ResourceType.Camera)
            {
                return false;
            }

            var uiModel = await vidResVm.ConfigureModelForRecordingLive();

            if (uiModel != null)
            {
                vidResVm.IsOnSlowSpeed = false;
                vidResVm.PlayerSpeed = 1;
                vidResVm.UIModel = uiModel;
                await vidResVm.ApplyBookmark(uiModel);
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Audio counterpart of ShowPlayerWithPlayback, with the same pre-alarm offset. Playback is
    /// used when a model is produced. Otherwise FixedAudioOutputDevice returns false and other
    /// types switch to live-recording mode, with no bookmark applied in either case.
    /// </summary>
    private async Task<bool> ShowAudioPlayerWithPlayback(AudioResourceVm audResVm)
    {
        try
        {
            var resModel = audResVm.ResourceModel;
            var resType = resModel.ResourceType;
            audResVm.CanTogglePlaybackMode = false;
            audResVm.CanShowCameraOptions = false;
            audResVm.CanShowCameraOptions = false;
            audResVm.PlaybackModeCommand = null;

            audResVm.ConfigurationCommand = null;
            audResVm.MuteVolumeCommand = null;
            if (AlarmHistory?.AlarmExtraData.FirstOrDefault()?.VideoMode == VideoModeType.PLAYBACK)
            {
                var startDateTime = AlarmHistory.AlarmStartDate;
                var preAlarmPlayback = AlarmHistory?.AlarmExtraData[0]?.PreAlarmPlayback ?? 0;
                var playbackModel =
                    await audResVm.ConfigureModelForRecording(startDateTime.AddSeconds(-preAlarmPlayback), true);
                if (playbackModel != null)
                {
                    audResVm.PlayerSpeed = 1;
                    audResVm.IsLive = false;

                    audResVm.UIModel = playbackModel;
                    return true;
                }
            }

            if (resType == ResourceType.FixedAudioOutputDevice)
            {
                return false;
            }

            var uiModel = await audResVm.ConfigureModelForRecordingLive();


            audResVm.IsOnSlowSpeed = false;
            audResVm.PlayerSpeed = 1;
            audResVm.UIModel = uiModel;
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each paging handler sets CurrentPage first, so the observing commands re-evaluate, and then
    /// loads that page. Errors are swallowed, so a failed fetch keeps the old rows under the new
    /// page number.
    /// </summary>
    private async void ExecuteFirstPageCommand()
    {
        try
        {
            CurrentPage = 1;
            await ShowAlarmHistory();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Example: from CurrentPage 2 this requests page 1, after which First and Previous disable.
    /// </summary>
    private async void ExecutePreviousPageCommand()
    {
        try
        {
            CurrentPage--;
            await ShowAlarmHistory(CurrentPage);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private async void ExecuteLastPageCommand()
    {
        try
        {
            CurrentPage = TotalPages;
            await ShowAlarmHistory(CurrentPage);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Example: with TotalPages 5 and CurrentPage 4 this loads page 5, after which Next and Last
    /// disable.
    /// </summary>
    private async void ExecuteNextPageCommand()
    {
        try
        {
            CurrentPage++;
            await ShowAlarmHistory(CurrentPage);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private async void ExecuteGotoPageCommand(int? pageNumber)
    {
        try
        {
            if (pageNumber.HasValue)
            {
                CurrentPage = pageNumber.Value;
                await ShowAlarmHistory(CurrentPage);
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }



    /// <summary>
    /// Requests one page of this alarm's history at the current page size, with both dates set to
    /// now in UTC. A null or empty result keeps the previous rows, but the panel is still shown and
    /// the browse audit entry written.
    /// </summary>
    public async Task ShowAlarmHistory(int pageNumber = 1)
    {
        try
        {
            var alarmHistoryQuery = new AlarmHistoryQuery
            {
                AlarmConfigurationData = null,
                AlarmID = AlarmHistory.AlarmID,
                AlarmStatusID = AlarmHistory.AlarmStatusID,
                FromDate = DateTime.Now.ToUniversalTime(),
                ToDate = DateTime.Now.ToUniversalTime(),
                PageNumber = pageNumber,
                NumberOfRowsToFetch = RowsToFetch
            };

            var result = await _alarmService.GetAlarmHistory(alarmHistoryQuery);
            if (result is { Length: > 0 })
            {
                AlarmHistoryPayloads = [.. result];
                TotalPages = AlarmHistoryPayloads.FirstOrDefault().TotalPageCount;
                RowCount = AlarmHistoryPayloads.Count;
                // Formats the rows in place. A missing user name, and an end date that is null or
                // DateTime.MinValue, become "N/A". The start date is always converted to local
                // time.
                AlarmHistoryPayloads.ToList().ForEach(v =>
                {
                    v.UserName ??= "N/A";
                    if (v.AlarmEndDate == null || v.AlarmEndDate == DateTime.MinValue)
                        v.AlarmEndDateString = "N/A";
                    else
                        v.AlarmEndDateString = v.AlarmEndDate.Value.ToLocalTime().ToString();

                    v.AlarmStartDateString = v.AlarmStartDate.Value.ToLocalTime().ToString();
                });
            }

            IsAlarmHistoryVisible = true;
            await _auditLogger.Log("Alarm_BrowseHistory", "Alarm", "View", $"User browse history for alarm {AlarmHistory.AlarmID}");
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            //Task Cancelled by user
        }
    }

    /// <summary>
    /// Asks the service on a thread-pool task for this alarm's additional information as an Event
    /// input, without waiting. Only the first result is kept, and its setter then derives the
    /// labels.
    /// </summary>
    public void GetAdditionalInfo()
    {
        try
        {
            _ = Task.Run(
                async () =>
                {
                    var addInfoQuery = new AlarmAdditionalInfoQuery
                    {
                        Ids = AlarmHistory.AlarmID.ToString(),
                        InputType = AlarmAdditionalInfoInputType.Event
                    };

                    var result = await _alarmService.GetAdditionInformation(addInfoQuery);
                    if (result is { Length: > 0 })
                    {
                        AlarmAdditionalInfo = result[0];
                    }
                });
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            //Task Cancelled by user
        }
    }

    /// <summary>
    /// Returns the name of the VAX door resource whose inside reader matches the id. It returns
    /// null for a null id, unloaded models or no match.
    /// </summary>
    private string GetVaxDoorName(uint? insideReaderId)
    {
        if (insideReaderId == null)
        {
            return null;
        }

        var resourceModels = _resourceService.ResourceStreamModels;
        return resourceModels?.FirstOrDefault(r =>
                r.ResourceType == ResourceType.VAXDoorResource && insideReaderId.Equals(r.VAXDoor?.InsideReaderId))
            ?.VAXDoor?.Name;
    }

    /// <summary>
    /// On a thread-pool task, takes only the first non-empty emission of the resource stream. It
    /// builds the tree, keeps the procedure resources, loads the actions and then applies existing
    /// acknowledgements; the last two steps read what the earlier ones set. Exceptions are
    /// swallowed, and nothing happens if the stream never emits a non-empty list.
    /// </summary>
    private void GetProcedureDetails()
    {
        _ = Task.Run(() =>
        {
            _resourceService.ResourceStream
                .Where(v => v.Any())
                .Take(1)
                .Subscribe(async v =>
                {
                    try
                    {
                        var resourceModels = v;
                        CreateResourceTree(resourceModels);
                        _procedureModels = resourceModels
                            .Where(r => r.ResourceType == ResourceType.Procedure)
                            .ToList();
                        await LoadProcedure();
                        await ProcessProc();
                    }
                    catch (Exception)
                    {
                        //ignored
                    }
                });
        });
    }

    /// <summary>
    /// Clears the acknowledged list at once. It clears the visible collection at background
    /// priority on the dispatcher and awaits that, so new actions are added only after the old rows
    /// are gone.
    /// </summary>
    private async Task ResetProcedure()
    {
        _ackAlarmActionVms.Clear();
        if (Application.Current?.Dispatcher != null)
        {
            await Application.Current.Dispatcher.BeginInvoke(() =>
            {
                AlarmActionCollection.Clear();
            }, DispatcherPriority.Background);
        }
    }

    /// <summary>
    /// Finds the alarm's procedure by Id string and keeps its non-deleted actions. With none,
    /// _alarmActionVms becomes empty so the later All and Any checks still work, and the old
    /// visible rows are not cleared.
    /// </summary>
    private async Task LoadProcedure()
    {
        try
        {
            var procedureResourceModel =
                _procedureModels.FirstOrDefault(p => p.Id.ToString() == AlarmHistory.ProcedureID);
            var actions = procedureResourceModel?.Actions?.Where(v => v is { IsDeleted: false })
                .ToList();

            if (actions is not null && actions.Any())
            {
                await ResetProcedure();
                ProcessAction(actions);
            }
            else
            {
                _alarmActionVms = [];
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Wraps each action in an AlarmActionVm that shares this view model's comment and download
    /// commands. It then reveals the chain from the first action on the dispatcher.
    /// </summary>
    private void ProcessAction(List<Action> actions)
    {
        _alarmActionVms = actions
        .Select(v => new AlarmActionVm(v)
        {
            OpenCommentCommand = OpenCommentCommand,
            DownloadProcedureCommand = DownloadProcedureCommand
        }).ToList();

        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            ProcessActionChain(_alarmActionVms, 0);
        });
    }

    /// <summary>
    /// Adds actions from index onward and continues while each added action has CanShowNextAction
    /// false. An action with it true ends the chain until it is acknowledged, when SetActionStatus
    /// resumes at the next index. Example: flags false, true, false show the first two, and
    /// acknowledging the second reveals the third.
    /// </summary>
    private void ProcessActionChain(List<AlarmActionVm> alarmActionList, int index)
    {
        if (index >= alarmActionList.Count)
        {
            return;
        }

        var alarmAction = alarmActionList[index];
        AddToAlarmCollection(alarmAction);
        if (!alarmAction.CanShowNextAction)
        {
            ProcessActionChain(alarmActionList, index + 1);
        }
    }

    /// <summary>
    /// Skips an Id that is already shown, so a resumed chain or a repeated acknowledgement adds no
    /// duplicate row.
    /// </summary>
    private void AddToAlarmCollection(AlarmActionVm alarmActionVm)
    {
        var item = AlarmActionCollection
            .FirstOrDefault(v => v.Id == alarmActionVm.Id);

        if (item == null)
        {
            AlarmActionCollection.Add(alarmActionVm);
        }
    }

    /// <summary>
    /// Asks the service which actions this alarm already has acknowledged. With none, closing is
    /// enabled only if no action is mandatory. Otherwise each distinct acknowledged action is
    /// recorded and applied on the dispatcher, which can reveal more actions and enable closing. An
    /// alarm with no procedure id always gets CanCloseAlarm true.
    /// </summary>
    private async Task ProcessProc()
    {
        try
        {
            var result = await _alarmService.GetAcknowledgedProcedures(AlarmHistory.AlarmID.ToString());
            if (result is not { Length: > 0 })
            {
                if (!_alarmActionVms.Any(v => v.IsAckMandatory))
                {
                    CanCloseAlarm = true;
                }
            }
            else
            {
                // Several rows for the same ProcedureActionID are reduced to the first one.
                var distinctProcedures = result.GroupBy(v => v.ProcedureActionID)
                    .Select(v => v.FirstOrDefault()).ToList();

                Application.Current?.Dispatcher.BeginInvoke(() =>
                {
                    distinctProcedures.ForEach(v =>
                    {
                        var alarmActionVm = _alarmActionVms.FirstOrDefault(x => x.Id == v.ProcedureActionID);
                        if (alarmActionVm is not null)
                        {
                            if (_ackAlarmActionVms.All(x => x.Id != alarmActionVm.Id))
                            {
                                _ackAlarmActionVms.Add(alarmActionVm);
                            }
                            SetActionStatus(alarmActionVm);
                        }
                    });
                    CloseAlarmCommand.RaiseCanExecuteChanged();
                }, DispatcherPriority.Background);
            }

            if (string.IsNullOrWhiteSpace(AlarmHistory.ProcedureID))
            {
                CanCloseAlarm = true;
            }
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            //Task Cancelled by user
        }
    }

    /// <summary>
    /// Marks the shown row, resumes the chain after it if it was gating the next action, and
    /// enables closing once every mandatory action is in _ackAlarmActionVms. CanCloseAlarm is only
    /// ever set to true in this class.
    /// </summary>
    private void SetActionStatus(AlarmActionVm ackAlarmAction)
    {
        SetAcknowledgedStatus(ackAlarmAction);
        if (ackAlarmAction.CanShowNextAction)
        {
            var index = _alarmActionVms.IndexOf(ackAlarmAction);
            ProcessActionChain(_alarmActionVms, index + 1);
        }

        // Example: with A mandatory, B optional and C mandatory, acknowledging A and C satisfies
        // this check; acknowledging only A does not.
        if (_alarmActionVms.All(x => !x.IsAckMandatory || (x.IsAckMandatory && _ackAlarmActionVms.Any(v => v.Id == x.Id))))
        {
            CanCloseAlarm = true;
        }
    }

    /// <summary>
    /// Handles acknowledgement broadcasts whose JSON names AlarmHandleDetails for this alarm; they
    /// are ignored until procedures have loaded. A ProcedureActionID updates the acknowledged set
    /// and the action status. An AssignToUserID updates the assignee and re-evaluates the close
    /// command. Malformed JSON or any failure is ignored.
    /// </summary>
    private void NotificationReceived(KeyValue keyValue)
    {
        if (keyValue != null)
        {
            try
            {
                var alarmActionData = JsonConvert.DeserializeObject<AlarmActionData>(keyValue.Value);
                if (_alarmActionVms != null && AlarmHistory != null && alarmActionData != null
                    && alarmActionData.Data != null
                    && alarmActionData.Name == "AlarmHandleDetails"
                    && alarmActionData.Data.AlarmID == AlarmHistory.AlarmID)
                {
                    if (!string.IsNullOrWhiteSpace(alarmActionData.Data.ProcedureActionID))
                    {
                        var ackAlarmAction = _alarmActionVms
                            .FirstOrDefault(v => v.Id == alarmActionData.Data.ProcedureActionID);

                        if (ackAlarmAction != null)
                        {
                            if (_ackAlarmActionVms.All(x => x.Id != ackAlarmAction.Id))
                            {
                                _ackAlarmActionVms.Add(ackAlarmAction);
                            }
                            // SetActionStatus changes the visible collection, so it runs on the
                            // dispatcher, while the acknowledged list above is updated at once.
                            Application.Current?.Dispatcher.BeginInvoke(() =>
                            {
                                SetActionStatus(ackAlarmAction);
                            }, DispatcherPriority.Background);
                        }
                    }

                    // The assignee update is independent of the action branch; one message can
                    // carry both.
                    if (alarmActionData.Data.AssignToUserID != null)
                    {
                        AlarmHistory.AssignToUserID = alarmActionData.Data.AssignToUserID;
                        ValidateCloseAlarmCommand();
                    }
                }
            }
            catch
            {
                //Bad message Retrieved
            }
        }
    }

    /// <summary>
    /// Only an action currently in AlarmActionCollection with the same Id is marked; a null
    /// argument matches nothing.
    /// </summary>
    private void SetAcknowledgedStatus(AlarmActionVm ackAlarmAction)
    {
        var actionVm = AlarmActionCollection.FirstOrDefault(v => v.Id == ackAlarmAction?.Id);
        if (actionVm != null)
        {
            actionVm.IsAcknowledged = true;
        }
    }

    /// <summary>
    /// Lets the user pick a folder, starting from My Documents, and builds a file name from the
    /// action's display name with FilesHelper. It then downloads the action's file there.
    /// Cancelling the folder dialog, or any error, does nothing.
    /// </summary>
    private async void DownloadProcedure(AlarmActionVm alarmActionVm)
    {
        try
        {
            var browserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                RootFolder = Environment.SpecialFolder.MyDocuments
            };
            var openFileResult = browserDialog.ShowDialog();
            if (openFileResult == System.Windows.Forms.DialogResult.OK)
            {
                var folderName = browserDialog.SelectedPath;
                var path = FilesHelper.GetValidFileName(folderName, alarmActionVm.FileDisplayName);
                await _alarmService.DownloadProcedure(alarmActionVm.FileId, path, folderName);
            }
        }
        catch (Exception)
        {
            //ignored
        }
    }

    /// <summary>
    /// Clears the previous reason, titles the dialog with the alarm id and hides the players before
    /// showing it. ExecuteCloseCommentCommand shows the players again.
    /// </summary>
    private void ShowCloseAlarmVm()
    {
        _closeAlarmVm.Reset();
        _closeAlarmDialogVm.Header = $"Reason to close Alarm {AlarmHistory.AlarmID}";
        HidePlayers();
        ShowDialog(_closeAlarmDialogVm);
    }

    /// <summary>
    /// Requires every shown action to allow closing; an empty collection passes. It then needs one
    /// of three: an extra-data entry allows closing without handling; the user is the assignee, an
    /// assignee is set and CanCloseAlarm is true; or the user is the assignee and an entry
    /// escalates. Example: the user is the assignee but CanCloseAlarm is false with no bypass or
    /// escalation, which gives false.
    /// </summary>
    private bool CanExecuteShowCloseAlarmVm()
    {
        var allActionsAllowClose = AlarmActionCollection.All(d => d.AllowCloseAlarm);
        var closeAlarmWoHandling = AlarmHistory?.AlarmExtraData != null &&
                                   AlarmHistory.AlarmExtraData.Any(v => v.AllowClosingwoHandling);
        var hasAssignee = !string.IsNullOrWhiteSpace(AlarmHistory?.AssignToUserID);
        var result = closeAlarmWoHandling ||
                     ((CanCloseAlarm && IsAssigneeCurrentUser && hasAssignee) || (IsAssigneeCurrentUser &&
                          (AlarmHistory?.AlarmExtraData != null &&
                           AlarmHistory.AlarmExtraData.Any(v => v.EscalateAlarm))));
        result = result && allActionsAllowClose;
        return result;
    }

    /// <summary>
    /// Recomputes the assignee flag, which is false when no alarm is set, and requeries the close
    /// command. NotificationReceived calls it after the assignee changes.
    /// </summary>
    public void ValidateCloseAlarmCommand()
    {
        IsAssigneeCurrentUser = AlarmHistory != null && _currentUser?.Id == AlarmHistory.AssignToUserID;
        CloseAlarmCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Hides the history panel, writes one close-history audit entry per loaded row, then clears
    /// the rows.
    /// </summary>
    private async void CloseAlarmHistory()
    {
        try
        {
            IsAlarmHistoryVisible = false;
            if (AlarmHistoryPayloads != null)
            {
                await Task.WhenAll(AlarmHistoryPayloads.Select(alarmHistoryPayload => _auditLogger.Log($"Alarm_CloseHistory", "Alarm", "View", $"User close history for alarm {alarmHistoryPayload.AlarmID}")));
                AlarmHistoryPayloads.Clear();
            }
        }
        catch (Exception)
        {
            //ignored
        }
    }

    /// <summary>
    /// Disposes the two floating players.
    /// </summary>
    public override void Dispose()
    {
        FloatingResourceVmScreen1?.Dispose();
        FloatingResourceVmScreen2?.Dispose();
    }

    /// <summary>
    /// Derives display fields in place on the info object. A profile image plus a message sets the
    /// card holder label to the first two space-separated words, so "Door A opened" gives "Door A".
    /// A plate number with loaded resources sets the localized LPR type, a camera label and both
    /// image URLs. Otherwise the localized sub-event type and the profile image URL are used.
    /// </summary>
    public void SetAlarmAdditionalInfo()
    {
        if (_alarmAdditionalInfo is { EventDetailObject: not null })
        {
            if (!string.IsNullOrWhiteSpace(_alarmAdditionalInfo.EventDetailObject.UserProfileImagePath) &&
                !string.IsNullOrWhiteSpace(_alarmAdditionalInfo.EventDetailObject.Message))
            {
                var messageParts = _alarmAdditionalInfo.EventDetailObject.Message.Split(" ");
                _alarmAdditionalInfo.EventDetailObject.CardHolderLabel =
                    messageParts.Length >= 2
                        ? string.Join(" ", messageParts[..2])
                        : string.Join(" ", messageParts);
            }
            if (_resourceService.ResourceStreamModels != null &&
                !string.IsNullOrWhiteSpace(_alarmAdditionalInfo.EventDetailObject.PlateNumber))
            {
                _alarmAdditionalInfo.EventDetailObject.EventLabel =
                    _localeService?.GetLocaleString(_alarmAdditionalInfo.EventDetailObject.LPRType.ToString());
                var sourceVm =
                    _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id.ToString() == AlarmHistory.SourceID);
                // The source's video sensor Id is matched against camera and external-camera
                // resources; with no match the label is null.
                if (sourceVm != null && sourceVm is { VideoSensor: not null })
                {
                    var camResource = _resourceService.ResourceStreamModels.FirstOrDefault(v =>
                        (v.ResourceType == ResourceType.ExternalCamera ||
                         v.ResourceType == ResourceType.Camera) &&
                        v.Id == sourceVm.VideoSensor.Id);
                    _alarmAdditionalInfo.EventDetailObject.CameraLabel = camResource?.Name;
                }
                else
                {
                    _alarmAdditionalInfo.EventDetailObject.CameraLabel =
                        _alarmAdditionalInfo.EventDetailObject.CamName;
                }

                _alarmAdditionalInfo.ImagePath = _alarmService.GetImageUrl(_alarmAdditionalInfo.EventDetailObject.ImagePath);
                _alarmAdditionalInfo.CutImagePath = _alarmService.GetImageUrl(_alarmAdditionalInfo.EventDetailObject.CutImagePath);
            }
            else
            {
                if (_alarmAdditionalInfo.EventDetailObject.SubEventType != null)
                {
                    _alarmAdditionalInfo.EventDetailObject.EventLabel =
                        _localeService?.GetLocaleString(_alarmAdditionalInfo.EventDetailObject.SubEventType);
                }

                _alarmAdditionalInfo.ImagePath = _alarmService.GetImageUrl(_alarmAdditionalInfo.EventDetailObject.UserProfileImagePath);
            }
        }
    }
}

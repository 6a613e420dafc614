/*
 * View model for the user-group configuration page. It keeps a filterable list of Active Directory
 * user groups and a detail pane for the one group that is selected. The list is filled by
 * LoadUserGroupManager, and notification events then keep it current after OnLogin subscribes.
 * Selection goes through SelectUserGroupCommand, which each item receives in LoadModel; when the
 * details have unsaved edits, it first asks the user to save or discard them. Status codes from
 * the service open a localized alert dialog instead of the normal result.
 */
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.Group;

public class UserGroupManagerVm : ConfigSectionBaseVm, IUserManager, IChangeNotifier
{
    #region Fields

    /// <summary>
    /// Dialog content for choosing Active Directory groups; its cancel command is the same
    /// DialogCancelCommand used by _dialogVm, so both hide _dialogVm.
    /// </summary>
    private readonly ActiveDirectoryDialogVm _activeDirectoryDialogVm;
    private readonly DialogVm _alertDialogVm;
    private readonly AlertVm _alertVm;
    private readonly DialogVm _dialogVm;

    private readonly IUserManagementService _userManagementService;

    private ObservableCollection<ActiveDirUserGroupVm> _activeDirUserGroupInfos = new();

    /// <summary>
    /// Filled by LoadAuthorizationRoles and passed to every LoadUserGroupDetails call, so details
    /// opened before it loads receive null.
    /// </summary>
    private List<AuthorizationRole> _authorizationRoles;

    private CompositeDisposable _compositeDisposable;

    /// <summary>
    /// Set only while ExecuteSelection clears the other items, so
    /// ExecuteSelectUserGroupCommandAsync returns at once if it runs during that loop.
    /// </summary>
    private bool _ignoreSelectionChange;

    /// <summary>
    /// Number of groups the service reported in Active Directory, kept so
    /// RemainingActiveDirGroupCount can be recomputed whenever the list grows or shrinks.
    /// </summary>
    private int _totalActiveDirGroupCount;

    #endregion

    #region Constructors

    /// <summary>
    /// Builds the dialogs and the detail pane, then registers the detail pane. Reading
    /// DialogCancelCommand here creates that command, so both dialogs share one instance.
    /// </summary>
    public UserGroupManagerVm(
        IUserManagementService userManagementService,
        INotificationService notificationService)
    {
        _userManagementService = userManagementService;
        _notificationService = notificationService;
        _activeDirectoryDialogVm = new ActiveDirectoryDialogVm(userManagementService);
        UserGroupDetailsVm = new GroupDetailsVm();
        _activeDirectoryDialogVm.CancelCommand = DialogCancelCommand;
        Init();
        _dialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 850,
            Height = 700,
            Content = _activeDirectoryDialogVm,
            CancelCommand = DialogCancelCommand,
            ShowActionButtons = false
        };
        _alertVm = new AlertVm
        {
            Content = _localeService.GetLocaleString("3520"),
            IsCancelVisible = false
        };
        // Both buttons of the alert only hide it; no other action follows an error.
        _alertDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = _alertVm,
            ShowHeader = true,
            Header = "Error on User Group",
            OkCommand = new DelegateCommand(() => { HideDialog(_alertDialogVm); }),
            CancelCommand = new DelegateCommand(() => { HideDialog(_alertDialogVm); })
        };
        RegisterProp();
    }

    private void RegisterProp()
    {
        RegisterObject(UserGroupDetailsVm);
    }

    #endregion

    #region Commands

    private ICommand _activeDirDialogCommand;

    public ICommand ActiveDirDialogCommand =>
        _activeDirDialogCommand ?? (_activeDirDialogCommand = new DelegateCommand(ExecuteActiveDirDialogCommand));

    private ICommand _clearFilterTextCommand;

    public ICommand ClearFilterTextCommand => _clearFilterTextCommand ??
                                              (_clearFilterTextCommand =
                                                  new DelegateCommand(() => { FilterText = string.Empty; }));

    private ICommand _deleteUserGroupCommand;

    /// <summary>
    /// The delete button is enabled only while at least one group is selected, and it is
    /// re-evaluated each time SelectedGroupCount changes.
    /// </summary>
    public ICommand DeleteUserGroupCommand => _deleteUserGroupCommand ??
                                              (_deleteUserGroupCommand = new DelegateCommand(
                                                      ExecuteDeleteUserGroupCommand,
                                                      () => SelectedGroupCount > 0)
                                                  .ObservesProperty(() => SelectedGroupCount));

    private ICommand _dialogCancelCommand;

    public ICommand DialogCancelCommand =>
        _dialogCancelCommand ?? (_dialogCancelCommand = new DelegateCommand(ExecuteDialogCancelCommand));

    private DelegateCommand<ActiveDirUserGroupVm> _selectUserGroupCommand;

    public DelegateCommand<ActiveDirUserGroupVm> SelectUserGroupCommand => _selectUserGroupCommand ??
                                                                           (_selectUserGroupCommand =
                                                                               new DelegateCommand<ActiveDirUserGroupVm
                                                                               >(ExecuteSelectUserGroupCommandAsync));

    #endregion

    #region Properties

    public ObservableCollection<ActiveDirUserGroupVm> ActiveDirUserGroupInfos
    {
        get => _activeDirUserGroupInfos;
        set => SetProperty(ref _activeDirUserGroupInfos, value);
    }

    private string _filterText;

    public string FilterText
    {
        get => _filterText;
        set
        {
            // Refreshing reruns the filter set in LoadUserGroups with the new text.
            SetProperty(ref _filterText, value);
            // RuleCollectionView may still be null. It is assigned only by LoadUserGroups.
            RuleCollectionView?.Refresh();
        }
    }

    private bool _isAllSelected;

    public bool IsAllSelected
    {
        get => _isAllSelected;
        set
        {
            SetProperty(ref _isAllSelected, value);
            // ExecuteSelectionCommand is cleared on every item before the bulk change and set
            // again after it. SelectedGroupCount is recounted once instead of per item.
            ActiveDirUserGroupInfos.ForEach(item => item.ExecuteSelectionCommand = false);
            ActiveDirUserGroupInfos.ForEach(item => item.IsSelected = value);
            SelectedGroupCount = ActiveDirUserGroupInfos.Count(item => item.IsSelected);
            ActiveDirUserGroupInfos.ForEach(item => item.ExecuteSelectionCommand = true);
        }
    }

    private int _remainingActiveDirGroupCount;

    public int RemainingActiveDirGroupCount
    {
        get => _remainingActiveDirGroupCount;
        set => SetProperty(ref _remainingActiveDirGroupCount, value);
    }

    private ICollectionView _ruleCollectionView;

    public ICollectionView RuleCollectionView
    {
        get => _ruleCollectionView;
        set => SetProperty(ref _ruleCollectionView, value);
    }

    private int _selectedGroupCount;

    public int SelectedGroupCount
    {
        get => _selectedGroupCount;
        set => SetProperty(ref _selectedGroupCount, value);
    }

    private bool _showUserGroupDetail;

    public bool ShowUserGroupDetail
    {
        get => _showUserGroupDetail;
        set => SetProperty(ref _showUserGroupDetail, value);
    }

    private int _totalGroupCount;

    public int TotalGroupCount
    {
        get => _totalGroupCount;
        set => SetProperty(ref _totalGroupCount, value);
    }

    private GroupDetailsVm _userGroupDetailsVm;

    public GroupDetailsVm UserGroupDetailsVm
    {
        get => _userGroupDetailsVm;
        set => SetProperty(ref _userGroupDetailsVm, value);
    }

    #endregion

    #region Methods

    /// <summary>
    /// A non-null group makes that group the only selection and shows its details. A null group
    /// recounts the IsSelected flags and shows details only if exactly one is set. For example,
    /// with three items selected the detail pane is hidden, and with one it loads that item.
    /// </summary>
    public void ExecuteSelection(ActiveDirUserGroupVm activeDirUserGroupVm)
    {
        if (activeDirUserGroupVm != null)
        {
            // The flag guards the loop below, whose IsSelected changes could otherwise reach the
            // selection handler and start a nested selection.
            _ignoreSelectionChange = true;
            ActiveDirUserGroupInfos.ToList().ForEach(item => item.IsSelected = false);
            activeDirUserGroupVm.IsSelected = true;
            _ignoreSelectionChange = false;
            SelectedGroupCount = 1;
            ShowUserGroupDetail = true;
            UserGroupDetailsVm.LoadUserGroupDetails(activeDirUserGroupVm, _authorizationRoles);
        }
        else
        {
            SelectedGroupCount = ActiveDirUserGroupInfos.Count(item => item.IsSelected);
            ShowUserGroupDetail = SelectedGroupCount == 1;
            if (ShowUserGroupDetail)
            {
                activeDirUserGroupVm = ActiveDirUserGroupInfos.FirstOrDefault(item => item.IsSelected);
                UserGroupDetailsVm.LoadUserGroupDetails(activeDirUserGroupVm, _authorizationRoles);
            }
        }
    }

    #endregion

    #region Notification Handling

    /// <summary>
    /// The "Object" value is JSON for an EventNotification whose Data is the new group. The view
    /// model is built on the calling thread, but the collection is changed on the UI dispatcher, so
    /// nothing is added if there is no current Application.
    /// </summary>
    public void HandleAdd(SystemEvent v)
    {
        var eventNotification = JsonConvert.DeserializeObject<EventNotification>(v.GetKeyValue("Object").Value);
        var userGroup = eventNotification?.Data;
        if (userGroup != null)
        {
            var userGroupVm = new ActiveDirUserGroupVm();
            userGroupVm.LoadModel(userGroup, SelectUserGroupCommand);
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                ActiveDirUserGroupInfos.Add(userGroupVm);
                TotalGroupCount = ActiveDirUserGroupInfos.Count;
                // For example, 10 Active Directory groups with 4 listed gives 6 remaining.
                RemainingActiveDirGroupCount = _totalActiveDirGroupCount - ActiveDirUserGroupInfos.Count;
            });
        }
    }

    /// <summary>
    /// Updates the matching item in place by Id. An event for a group that is not listed is
    /// ignored, and no new item is added.
    /// </summary>
    public void HandleChange(SystemEvent v)
    {
        var keyValue = v.GetKeyValue("Object");
        var eventNotification = JsonConvert.DeserializeObject<EventNotification>(keyValue.Value);
        var userGroup = eventNotification?.Data;
        if (userGroup != null)
        {
            ActiveDirUserGroupInfos?.FirstOrDefault(item => item.Id == userGroup.Id)?.LoadModel(userGroup,
                SelectUserGroupCommand);
        }
    }

    /// <summary>
    /// The group is matched by the event's SourceId before dispatching, and only the removal and
    /// the recount run on the UI thread. The detail pane stays visible only if exactly one selected
    /// item remains.
    /// </summary>
    public void HandleDelete(SystemEvent v)
    {
        var userGroup = ActiveDirUserGroupInfos.FirstOrDefault(item => item.Id == v.SourceId);
        if (userGroup != null)
            Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                ActiveDirUserGroupInfos.Remove(userGroup);
                TotalGroupCount = ActiveDirUserGroupInfos.Count;
                RemainingActiveDirGroupCount = _totalActiveDirGroupCount - ActiveDirUserGroupInfos.Count;
                SelectedGroupCount = ActiveDirUserGroupInfos.Count(item => item.IsSelected);
                ShowUserGroupDetail = SelectedGroupCount == 1;
            });
    }

    #endregion

    #region Data Loading

    /// <summary>
    /// Returns the service error code, or 0 when there is none. The total is updated only when a
    /// result list came back, so a failed call keeps the previous count.
    /// </summary>
    public async Task<int> LoadActiveDirectoryGroupCount()
    {
        var response = await _userManagementService.GetActiveDirectoryGroup();
        if (response?.Result != null)
        {
            _totalActiveDirGroupCount = response.Result.Count;
            RemainingActiveDirGroupCount = _totalActiveDirGroupCount - ActiveDirUserGroupInfos.Count;
        }

        return response?.Error?.Code ?? 0;
    }

    /// <summary>
    /// Order matters: the count check can stop the load, and the roles must be present before the
    /// first group's details are loaded.
    /// </summary>
    public async void LoadUserGroupManager()
    {
        try
        {
            var statusCode = await LoadActiveDirectoryGroupCount();

            // A positive code shows the localized alert, and the list is not loaded.
            if (statusCode > 0)
            {
                ShowAlertDialogContent(statusCode);
                return;
            }

            await LoadUserGroups();
            await LoadAuthorizationRoles();
            var activeDirUserGroupVm = ActiveDirUserGroupInfos.FirstOrDefault();
            if (activeDirUserGroupVm != null)
            {
                activeDirUserGroupVm.IsSelected = true;
                UserGroupDetailsVm.LoadUserGroupDetails(activeDirUserGroupVm, _authorizationRoles);
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// A null result leaves the current list and view untouched.
    /// </summary>
    public async Task LoadUserGroups()
    {
        var activeDirUserGroups = await _userManagementService.GetActiveDirUserGroups();
        if (activeDirUserGroups != null)
        {
            // The old item view models are disposed before the collection is replaced with new
            // ones.
            ActiveDirUserGroupInfos?.ForEach(item => { item.Dispose(); });
            ActiveDirUserGroupInfos = new ObservableCollection<ActiveDirUserGroupVm>(
                activeDirUserGroups.Select(v =>
                {
                    var userGroupVm = new ActiveDirUserGroupVm();
                    userGroupVm.LoadModel(v, SelectUserGroupCommand);
                    return userGroupVm;
                }).ToList()
            );
            TotalGroupCount = ActiveDirUserGroupInfos.Count;
            // The collection instance is new, so a new default view is taken for it. The filter
            // keeps items whose Name or Description contains FilterText, ignoring case. For
            // example, "adm" matches "Admins". An empty filter keeps every item whose Name or
            // Description is not null.
            RuleCollectionView = CollectionViewSource.GetDefaultView(ActiveDirUserGroupInfos);
            RuleCollectionView.Filter = o => o is ActiveDirUserGroupVm vm &&
                                             (vm.Name?.Contains(FilterText ?? string.Empty,
                                                  StringComparison.OrdinalIgnoreCase) == true ||
                                              vm.Description?.Contains(FilterText ?? string.Empty,
                                                  StringComparison.OrdinalIgnoreCase) == true);
        }
    }

    #endregion

    #region Reset, Save And Audit

    /// <summary>
    /// Restores the detail pane from its loaded data and clears its dirty state. The group list is
    /// not reloaded.
    /// </summary>
    public override void Reset(bool suppressSpinner)
    {
        UserGroupDetailsVm.Reload();
        UserGroupDetailsVm.ResetChangeStatus();
    }

    /// <summary>
    /// The change state is cleared and an audit entry written only when the service reports that
    /// the update succeeded. A failed update leaves the details dirty.
    /// </summary>
    public override async Task Save(bool suppressSpinner)
    {
        var activeDirUserGroup = UserGroupDetailsVm.GetActiveDirUserGroup();
        if (await _userManagementService.UpdateActiveDirUserGroup(activeDirUserGroup))
        {
            UserGroupDetailsVm.ResetChangeStatus();
            await AuditOnSave();
        }
    }

    protected override void OnLogin()
    {
        // The container is created before InitializeData adds the subscription to it; disposing it
        // in OnLogout ends that subscription.
        _compositeDisposable = new CompositeDisposable();
        base.OnLogin();
        InitializeData();
    }

    protected override void OnLogout()
    {
        _compositeDisposable?.Dispose();
        base.OnLogout();
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigUserGroups", "Modification", "Update",
            string.Format("{0} modified", "UserGroups"));
    }

    #endregion

    #region UI Interactions

    private async void ExecuteActiveDirDialogCommand()
    {
        try
        {
            // The current list is passed so the dialog can compare it with the directory. A
            // positive status shows the alert instead of the dialog.
            var statusCode = await _activeDirectoryDialogVm.LoadActiveDirectories(ActiveDirUserGroupInfos.ToList());
            if (statusCode > 0)
            {
                ShowAlertDialogContent(statusCode);
                return;
            }

            ShowDialog(_dialogVm);
        }
        catch (Exception e)
        {
        }
    }

    private async void ExecuteDeleteUserGroupCommand()
    {
        try
        {
            // Only the ids are sent. This method leaves ActiveDirUserGroupInfos unchanged; items
            // leave it in HandleDelete when the delete events arrive.
            var selectedIdList = ActiveDirUserGroupInfos.Where(item => item.IsSelected).ToList()
                .Select(item => item.Id).ToList();
            await _userManagementService.DeleteActiveDirUserGroups(selectedIdList);
        }
        catch (Exception e)
        {
        }
    }

    private void ExecuteDialogCancelCommand()
    {
        HideDialog(_dialogVm);
    }

    /// <summary>
    /// When the details are dirty, the save dialog is shown and the handler waits until _tcs is
    /// completed. True saves and false discards, and in both cases the new selection then proceeds.
    /// Null hides the dialog and keeps the current selection.
    /// </summary>
    private async void ExecuteSelectUserGroupCommandAsync(ActiveDirUserGroupVm activeDirUserGroupVm)
    {
        try
        {
            if (_ignoreSelectionChange)
            {
                return;
            }

            if (UserGroupDetailsVm.IsDirty)
            {
                _tcs = new TaskCompletionSource<bool?>();
                ShowDialog(SaveDialogVm);
                var state = await _tcs.Task;
                if (state != null)
                {
                    if (state is true)
                    {
                        await Save(true);
                    }
                    else if (state is false)
                    {
                        Reset(true);
                    }
                }

                if (state is null)
                {
                    _tcs = null;
                    HideDialog(SaveDialogVm);
                    return;
                }

                _tcs = null;
                HideDialog(SaveDialogVm);
            }

            ExecuteSelection(activeDirUserGroupVm);
        }
        catch (Exception e)
        {
        }
    }

    #endregion

    #region User Group Subscription

    /// <summary>
    /// Routes each user-group event by its operation; events with any other operation are ignored.
    /// </summary>
    private void HandleUserGroup(SystemEvent v)
    {
        if (v.Operation == EventOperation.Create)
        {
            HandleAdd(v);
        }
        else if (v.Operation == EventOperation.Deleted)
        {
            HandleDelete(v);
        }
        else if (v.Operation == EventOperation.Changed)
        {
            HandleChange(v);
        }
    }

    private void InitializeData()
    {
        // Only events whose source type is UserGroup reach HandleUserGroup.
        _compositeDisposable.Add(_notificationService.Subscribe(EventType.EventChanged, true)
            .Where(v => v.SourceType == SourceType.UserGroup).Subscribe(HandleUserGroup));
    }

    #endregion

    #region Load And Show Dialog content

    private async Task LoadAuthorizationRoles()
    {
        _authorizationRoles = await _userManagementService.GetAuthorizationRoles();
    }

    #region Error Dialog

    private void ShowAlertDialogContent(int statusCode)
    {
        // The status code, written as decimal text, is used as the locale key; for example, code
        // 12 looks up "12".
        _alertVm.Content = _localeService.GetLocaleString(statusCode.ToString());
        ShowDialog(_alertDialogVm);
    }

    #endregion

    #endregion
}

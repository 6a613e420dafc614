/*
 * Lets a user pick one person to assign a set of alarms to. GetAssignToDetails stores the roles,
 * known users and directory flag, and FetchUserList then fetches more users on a background task,
 * merges them with the known ones and publishes a view of selectable items. Selection changes on
 * those items set SelectedUserForAssignment and refresh the assign command, while FilterText
 * narrows the shown view. The assign command sends one query per selected alarm not already
 * assigned to that user. On success it updates the alarms locally and writes audit entries, and in
 * either case it closes the dialog and raises OnAlarmAction.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Alarms.ViewModels
{
    public class AlarmsAssignToVm : LocaleVm
    {
        private readonly IAuditLogger _auditLogger;
        private readonly IAlarmService _alarmService;
        /// <summary>
        /// Set only by selection changes on the payload items; Reset does not clear it.
        /// </summary>
        public User SelectedUserForAssignment { get; private set; }
        private List<AlarmHistory> _selectedAlarms;
        private List<string> _roles;
        private List<User> _users;
        
        /// <summary>
        /// The full, unfiltered list of selectable users, read by both FilterText and the
        /// can-execute check.
        /// </summary>
        private List<SelectableVm<User>> _payLoads = new List<SelectableVm<User>>();
        private bool _isActiveDirectory;
        private string _header;
        private bool _loadUsersError;

        public ICommand CloseDialogCommand { get; set; }

        public event Action<int> OnAlarmAction;

        private DelegateCommand _refreshUserListCommand;
        /// <summary>
        /// Reuses the roles, users and directory flag stored by the last GetAssignToDetails call,
        /// so that call must come first.
        /// </summary>
        public DelegateCommand RefreshUserListCommand => _refreshUserListCommand ??= new DelegateCommand(FetchUserList);
        
        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public bool LoadUsersError
        {
            get => _loadUsersError;
            private set => SetProperty(ref _loadUsersError, value);
        }

        public List<AlarmHistory> SelectedAlarms
        {
            get => _selectedAlarms;
            set => SetProperty(ref _selectedAlarms, value);
        }

        public AlarmsAssignToVm(IAlarmService alarmService, IAuditLogger auditLogger)
        {
            _auditLogger = auditLogger;
            _alarmService = alarmService;
            SubscribeLocaleChange();
        }

        public void GetAssignToDetails(AlarmExtraData alarmExtraData, bool isActiveDirectory)
        {
            // Roles is copied into a new list, while the users list is kept as given and later
            // merged into the payloads.
            _roles = alarmExtraData.Roles.ToList();
            _users = alarmExtraData.Users;
            _isActiveDirectory = isActiveDirectory;
            FetchUserList();
        }

        private void FetchUserList()
        {
            Task.Run(async () =>
                     {
                         try
                         {
                             // Because of this clear, a failure before the reassignment below
                             // leaves the list empty, and the finally block then reports
                             // LoadUsersError.
                             _payLoads?.Clear();
                             ShowProgressSpinner();
                             var assignToUsers = await _alarmService.GetAssignToPayLoads(_roles, _isActiveDirectory);
                             var users = assignToUsers?.Select(s => new User { Id = s.Id, Name = s.UserName }).ToList();
                             var pagedUsers = _users;
                             if (users != null && users.Any())
                             {
                                 // Known users come first, and a fetched user is added only if no
                                 // known user has its Id; e.g. known Ids 1,2 and fetched Ids 2,3
                                 // give 1,2,3, keeping the known entry for 2.
                                 pagedUsers = _users.Concat(users.Where(x => _users.All(y => y.Id != x.Id)).ToList()).ToList();
                             }
                             _payLoads = pagedUsers.Select(v =>
                                                           {
                                var sv = new SelectableVm<User>(v);
                                // Routes each item's selection change to
                                // SelectableUser_PropertyChanged.
                                sv.PropertyChanged += SelectableUser_PropertyChanged;
                                return sv;
                            }).ToList();
                             // The lambda captures this local reference instead of reading the
                             // field later, when the dispatcher runs it.
                             var payLoads = _payLoads;
                             // A CollectionView belongs to the thread that creates it, so the view
                             // is created and assigned on the UI dispatcher.
                             System.Windows.Application.Current.Dispatcher.Invoke(() => AssignToPayLoads = CollectionViewSource.GetDefaultView(payLoads));
                         }
                         catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
                         {
                         }
                         finally
                         {
                             HideProgressSpinner();
                             // Runs after success, cancellation or any other failure; an empty
                             // list, including one left by the clear above, sets the error flag.
                             LoadUsersError = _payLoads?.Count == 0;
                         }
                     });
        }

        private void SelectableUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectableVm<User>.IsSelected))
            {
                var sv = sender as SelectableVm<User>;
                // Deselecting moves SelectedUserForAssignment to another selected item if any;
                // otherwise the last selected user stays set.
                if (sv?.IsSelected == true)
                {
                    SelectedUserForAssignment = sv.Item;
                }
                else if (sv != null && sv.Item == SelectedUserForAssignment)
                {
                    SelectedUserForAssignment = _payLoads?.FirstOrDefault(v => v.IsSelected)?.Item ?? sv.Item;
                }
                // Enablement depends on the IsSelected flags, not on SelectedUserForAssignment.
                AssignToUserCommand.RaiseCanExecuteChanged();
            }
        }

        private ICollectionView _assignToPayLoads;
        
        public ICollectionView AssignToPayLoads
        {
            get => _assignToPayLoads;
            set => SetProperty(ref _assignToPayLoads, value);
        }

        private string _filterText;
        
        public string FilterText
        {
            get => _filterText;
            set
            {
                SetProperty(ref _filterText, value);
                // Matches the trimmed text anywhere in the name, ignoring case, against the full
                // list; e.g. " ann " matches "Joanne", and blank text restores every user. A new
                // default view is built each time.
                var filteredPayLoads = string.IsNullOrWhiteSpace(FilterText) ? _payLoads : _payLoads.Where(v => v.Item.Name.ToString().Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                AssignToPayLoads = CollectionViewSource.GetDefaultView(filteredPayLoads);
            }
        }

        private DelegateCommand _clearCommand;
        
        public DelegateCommand ClearFilterTextCommand
        {
            get { return _clearCommand ?? (_clearCommand = new DelegateCommand(() => { FilterText = string.Empty; })); }
        }

        private DelegateCommand _assignToUserCommand;

        public DelegateCommand AssignToUserCommand => _assignToUserCommand ??= new DelegateCommand(AssignToUserAlarmAction, CanAssignToUserAlarmAction);
        
        private bool CanAssignToUserAlarmAction()
        {
            // Enabled while at least one payload item is selected.
            return _payLoads != null && _payLoads.Any(v => v.IsSelected);
        }

        private async void AssignToUserAlarmAction()
        {
            try
            {
                // Alarms already assigned to the chosen user are left out of the request.
                var assignToQuery = SelectedAlarms
                                   .Where(v => v.AssignToUserID != SelectedUserForAssignment.Id)
                                   .Select(v => new AssignToQuery
                                   {
                                       AlarmID = v.AlarmID,
                                       AssignToUserID = SelectedUserForAssignment.Id,
                                       AssignToUserName = SelectedUserForAssignment.Name,
                                       Comments = "No Comments",
                                       HandleDescription = "Alarm Handle",
                                       AlarmActionID = 2,
                                       HandleDateTime = DateTime.Now.ToUniversalTime()
                                   }).ToArray();
                // With nothing to change, the dialog closes without a service call and
                // OnAlarmAction is not raised.
                if (!assignToQuery.Any())
                {
                    CloseDialogCommand?.Execute(null);
                    return;
                }
                var isSuccessful = await _alarmService.ExecuteAlarmAction(assignToQuery);
                if (isSuccessful)
                {
                    // Updates every selected alarm, including ones left out of the request; e.g.
                    // with three selected and one already assigned, two queries are sent but three
                    // alarms are updated and logged.
                    SelectedAlarms.ForEach(v => { v.AssignToUserID = SelectedUserForAssignment.Id; v.AssignToUserName = SelectedUserForAssignment.Name; v.AlarmStatus = "INPROGRESS"; });
                    // Writes one audit entry per alarm, runs them concurrently and waits for all
                    // of them before the dialog closes.
                    await Task.WhenAll(SelectedAlarms.Select(alarm => _auditLogger.Log("Alarm_Assign", "Alarm", "Assign", $"User assign alarm {alarm.AlarmID} to {alarm.AssignToUserID}")));
                }
                // Reached whether or not the service reported success.
                CloseDialogCommand?.Execute(null);
                OnAlarmAction?.Invoke(1);
            }
            catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
            {
            }
        }
 
        public void Reset()
        {
            // Each deselection runs SelectableUser_PropertyChanged, and clearing the filter then
            // rebuilds the view from the full list.
            _payLoads?.ForEach(v => { v.IsSelected = false; });
            FilterText = string.Empty;
        }
    }
}

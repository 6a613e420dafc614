/*
 * Lets the user pick directory groups to add. LoadActiveDirectories fetches groups from the user
 * management service, drops those whose names are already in the given list, and wraps the rest as
 * ActiveDirGroupInfo items shown through a filtered collection view. Each item's IsSelected setter
 * runs SelectGroupCommand with null, which recounts the selection and updates the select-all
 * state, while IsAllSelected pushes one value to every item. ApplyCommand sends the selected
 * groups to the service and, on success, runs the externally assigned CancelCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.UserManagement.Authentication;
using System.Collections.ObjectModel;

namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.Group;

public class ActiveDirectoryDialogVm : LocaleVm
{
    #region Fields

    private readonly IUserManagementService _userManagementService;
    /// <summary>
    /// The already assigned groups passed to the last load, kept so RefreshCommand can repeat the
    /// same exclusion.
    /// </summary>
    private List<ActiveDirUserGroupVm> _activeDirUserGroupVms;
    private ObservableCollection<ActiveDirGroupInfo> _activeDirGroupInfos;
    private ICommand _applyCommand;
    private ICommand _cancelCommand;
    private ICommand _clearFilterTextCommand;
    private string _filterText;
    private bool _isAllSelected;
    private ICommand _refreshCommand;
    private ICollectionView _ruleCollectionView;
    private int _selectedGroupCount;
    private ICommand _selectGroupCommand;
    private int _totalGroupCount;

    #endregion Fields

    #region Constructors

    public ActiveDirectoryDialogVm(IUserManagementService userManagementService)
    {
        _userManagementService = userManagementService;
    }

    #endregion Constructors

    #region Properties

    public ObservableCollection<ActiveDirGroupInfo> ActiveDirGroupInfos
    {
        get => _activeDirGroupInfos;
        set => SetProperty(ref _activeDirGroupInfos, value);
    }

    /// <summary>
    /// Enabled only while at least one group is selected; ObservesProperty re-queries CanExecute
    /// whenever SelectedGroupCount changes.
    /// </summary>
    public ICommand ApplyCommand => _applyCommand ??= new DelegateCommand(ExecuteApplyCommand, () => SelectedGroupCount > 0)
        .ObservesProperty(() => SelectedGroupCount);

    /// <summary>
    /// Has no default value; the host assigns it, and ExecuteApplyCommand runs it after a
    /// successful add.
    /// </summary>
    public ICommand CancelCommand
    {
        get => _cancelCommand;
        set => SetProperty(ref _cancelCommand, value);
    }

    public ICommand ClearFilterTextCommand =>
        _clearFilterTextCommand ??= new DelegateCommand(() => FilterText = string.Empty);

    public string FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);
            // RuleCollectionView is only assigned by LoadActiveDirectories, so it may still be null
            // before the first load.
            RuleCollectionView?.Refresh();
        }
    }

    /// <summary>
    /// Selects or clears every loaded item, including items hidden by the filter, then recounts
    /// once. ExecuteSelectionCommand is turned off on all items during the bulk change and back on
    /// afterwards.
    /// </summary>
    public bool IsAllSelected
    {
        get => _isAllSelected;
        set
        {
            SetProperty(ref _isAllSelected, value);
            if (ActiveDirGroupInfos == null) return;

            ActiveDirGroupInfos.ForEach(item => item.ExecuteSelectionCommand = false);
            ActiveDirGroupInfos.ForEach(item => item.IsSelected = value);
            SelectedGroupCount = ActiveDirGroupInfos.Count(item => item.IsSelected);
            ActiveDirGroupInfos.ForEach(item => item.ExecuteSelectionCommand = true);
        }
    }

    public ICommand RefreshCommand => _refreshCommand ??= new DelegateCommand(ExecuteRefreshCommand);

    public ICollectionView RuleCollectionView
    {
        get => _ruleCollectionView;
        set => SetProperty(ref _ruleCollectionView, value);
    }

    public int SelectedGroupCount
    {
        get => _selectedGroupCount;
        set => SetProperty(ref _selectedGroupCount, value);
    }

    public ICommand SelectGroupCommand => _selectGroupCommand ??=
        new DelegateCommand<ActiveDirGroupInfo>(ExecuteSelectGroupCommand);

    public int TotalGroupCount
    {
        get => _totalGroupCount;
        set => SetProperty(ref _totalGroupCount, value);
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Each selected item becomes an AddActiveDirectoryGroup request tagged with the directory
    /// authentication service id; with nothing selected the list is empty.
    /// </summary>
    public List<AddActiveDirectoryGroup> GetActiveDirGroups()
    {
        return ActiveDirGroupInfos
            .Where(item => item.IsSelected)
            .ToList()
            .Select(v => new AddActiveDirectoryGroup
            {
                Name = v.Name,
                Description = v.Description,
                AuthenticationServiceId = AuthConfigVm.ActiveDirectoryAuthId
            })
            .ToList();
    }

    /// <summary>
    /// Returns the service's error code, or 0 when the response or its error is null. When Result
    /// is null, the current items, view and counts stay as they were.
    /// </summary>
    public async Task<int> LoadActiveDirectories(List<ActiveDirUserGroupVm> activeDirUserGroupVms)
    {
        _activeDirUserGroupVms = activeDirUserGroupVms;
        var activeDirectoryGroups = await _userManagementService.GetActiveDirectoryGroup();

        if (activeDirectoryGroups?.Result != null)
        {
            // Uses List.Contains with default string equality, so matching is exact and
            // case-sensitive: an existing 'Admins' hides a fetched 'Admins' but not 'admins'.
            var groups = activeDirUserGroupVms.Select(item => item.Name).ToList();
            var filteredActiveDirectoryGroups =
                activeDirectoryGroups.Result.Where(item => !groups.Contains(item.Name)).ToList();

            ActiveDirGroupInfos?.ForEach(item => item.Dispose());
            
            ActiveDirGroupInfos = new ObservableCollection<ActiveDirGroupInfo>(
                filteredActiveDirectoryGroups.Select(v =>
                {
                    var activeDirGroupsInfo = new ActiveDirGroupInfo();
                    activeDirGroupsInfo.LoadModel(v, SelectGroupCommand);
                    return activeDirGroupsInfo;
                }).ToList());

            // The default view is shared by every binding to the same collection, so the filter
            // below applies to all of them.
            RuleCollectionView = CollectionViewSource.GetDefaultView(ActiveDirGroupInfos);
            // An item is shown when its name or description contains the filter text, ignoring
            // case. An empty or null filter matches any item with a non-null name or description,
            // while an item with both null stays hidden.
            RuleCollectionView.Filter = o => o is ActiveDirGroupInfo item && ((item.Name?.Contains(FilterText ?? string.Empty,
                                                  StringComparison.OrdinalIgnoreCase) ?? false)
                                              || (item.Description?.Contains(FilterText ?? string.Empty,
                                                  StringComparison.OrdinalIgnoreCase) ?? false));
            TotalGroupCount = ActiveDirGroupInfos.Count;
            // New items start unselected, so this is 0 right after a load.
            SelectedGroupCount = ActiveDirGroupInfos.Count(item => item.IsSelected);
        }

        return activeDirectoryGroups?.Error?.Code ?? 0;
    }

    /// <summary>
    /// Any exception from building or sending the request is caught and dropped. When the service
    /// returns false, the dialog stays open.
    /// </summary>
    private async void ExecuteApplyCommand()
    {
        try
        {
            var addActiveDirectoryGroups = GetActiveDirGroups();
            var result = await _userManagementService.AddActiveDirectoryGroup(addActiveDirectoryGroups);
            if (result) CancelCommand.Execute(null);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reuses the list saved by the previous load; any exception is swallowed.
    /// </summary>
    private async void ExecuteRefreshCommand()
    {
        try
        {
            await LoadActiveDirectories(_activeDirUserGroupVms);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A non-null argument makes that group the only selection. A null argument, which every item's
    /// IsSelected setter sends, recounts the selection. It then sets IsAllSelected's backing field
    /// directly, so the setter's bulk update does not run, and raises the change by hand. For
    /// example, 2 of 3 selected gives false, 3 of 3 gives true, and an empty list gives 0 == 0, so
    /// true.
    /// </summary>
    private void ExecuteSelectGroupCommand(ActiveDirGroupInfo activeDirGroupInfo)
    {
        if (activeDirGroupInfo != null)
        {
            // Each IsSelected change here re-enters this method with null and recounts, before the
            // count is set to 1 below.
            ActiveDirGroupInfos.ForEach(item => item.IsSelected = false);
            activeDirGroupInfo.IsSelected = true;
            SelectedGroupCount = 1;
        }
        else
        {
            SelectedGroupCount = ActiveDirGroupInfos.Count(item => item.IsSelected);
            _isAllSelected = SelectedGroupCount == ActiveDirGroupInfos.Count;
            RaisePropertyChanged(nameof(IsAllSelected));
        }
    }

    public override void Dispose()
    {
        ActiveDirGroupInfos?.ForEach(item => item.Dispose());
        base.Dispose();
    }

    #endregion Methods
}

/// <summary>
/// One selectable group row; LoadModel copies the name and description from the service model and
/// attaches the selection command.
/// </summary>
public class ActiveDirGroupInfo : LocaleVm
{
    private string _description;
    private bool _isSelected;
    private string _name;
    private ICommand _selectGroupCommand;

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    /// <summary>
    /// Read by ActiveDirUserGroupVm's IsSelected to decide whether to run its command; this class's
    /// own setter does not check it.
    /// </summary>
    public bool ExecuteSelectionCommand { get; set; } = true;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // The command runs on every set, even when the value is unchanged.
            SetProperty(ref _isSelected, value);
            SelectGroupCommand?.Execute(null);
        }
    }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public ICommand SelectGroupCommand
    {
        get => _selectGroupCommand;
        set => SetProperty(ref _selectGroupCommand, value);
    }

    public void LoadModel(ActiveDirectoryGroup activeDirectoryGroup, ICommand selectGroupCommand)
    {
        Name = activeDirectoryGroup.Name;
        Description = activeDirectoryGroup.Description;
        SelectGroupCommand = selectGroupCommand;
    }
}

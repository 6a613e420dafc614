/*
 * Shows a list of roles through a filtered, sorted default collection view so the user can pick
 * one. Assigning RoleCollection builds that view with a case-insensitive name filter and a Name
 * sort held in _sd, and later FilterText changes only refresh it. SortCommand flips the sort
 * direction, and Reset puts it back to descending and clears SelectedRole; Reset runs on logout
 * and on Dispose. Each change of SelectedRole makes ApplyCommand re-query whether it can run.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

public class RoleDialogVm : LocaleVm
{
    protected IDisposable _disposable;

    #region Private Fields

    private string _filterText = string.Empty;
    private DelegateCommand? _resetFilterText;
    private List<RoleInfo>? _roleCollection;
    private ICollectionView? _roleCollectionView;
    private RoleInfo? _selectedRole;
    /// <summary>
    /// SortDescription is a struct, so the view keeps its own copy; changing _sd.Direction alone
    /// does not touch the view, which is why Reset and ExecuteSortCommand clear the descriptions
    /// and add _sd again.
    /// </summary>
    private SortDescription _sd = new()
    {
        Direction = ListSortDirection.Descending,
        PropertyName = "Name"
    };
    private ICommand? _sortCommand;

    #endregion Private Fields

    #region Public Properties

    /// <summary>
    /// Gets the command instance that triggered when user wants to Select or Apply Edited friendly information.
    /// </summary>
    public DelegateCommand<RoleInfo> ApplyCommand { get; set; }

    /// <summary>
    /// To reset filter text. The given filtered text from RoleCollectionView will be reset as empty string
    /// </summary>
    public DelegateCommand ClearFilterTextCommand => _resetFilterText ??= new DelegateCommand(() =>
        {
            FilterText = string.Empty;
        });

    /// <summary>
    /// To use a specific Command after UserLoginDialog was autocollapsed by IPanelService
    /// </summary>
    public ICommand CloseCommand { get; set; }

    /// <summary>
    /// To search or Filter role collection.
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set => SetProperty(ref _filterText, value, () =>
        {
            RoleCollectionView?.Refresh();
        });
    }

    public List<RoleInfo>? RoleCollection
    {
        get => _roleCollection;
        set => SetProperty(ref _roleCollection, value, () =>
        {

            // Every item view of this list instance is the one returned here, so the filter and
            // sort set below apply wherever the list is bound through its default view.
            var view = CollectionViewSource.GetDefaultView(_roleCollection);

            view.Filter = new Predicate<object>(o =>
            {
                var m = o as RoleInfo;
                // A role whose Name is null always passes the filter. An empty FilterText also
                // lets every role through, since Contains("") is true.
                return m != null && (m.Name?.Contains(FilterText ?? string.Empty, StringComparison.OrdinalIgnoreCase) ?? true);
            });
            view.SortDescriptions.Add(_sd);

            RoleCollectionView = view;
        });
    }

    public ICollectionView? RoleCollectionView
    {
        get => _roleCollectionView;
        set => SetProperty(ref _roleCollectionView, value);
    }

    public RoleInfo? SelectedRole
    {
        get => _selectedRole;
        set => SetProperty(ref _selectedRole, value, () =>
        {
            ApplyCommand?.RaiseCanExecuteChanged();
        });
    }

    public ICommand SortCommand => _sortCommand ??= new DelegateCommand(ExecuteSortCommand);

    #endregion Public Properties

    public virtual void CommandExecuteChange()
    {
        ApplyCommand?.RaiseCanExecuteChanged();
    }

    public override void Dispose()
    {
        base.Dispose();
        // Base disposal runs first, then the view's sort and the selection are reset, and only
        // then is the held subscription released.
        Reset();
        _disposable?.Dispose();
    }

    public void LoadRole(List<RoleInfo> roleList)
    {
        // A null or empty list is ignored, so the roles shown before stay in place.
        if (roleList != null && roleList.Any())
        {
            RoleCollection = roleList;
        }
    }

    public void Reset()
    {
        if (RoleCollectionView != null)
        {
            RoleCollectionView.SortDescriptions.Clear();
            _sd.Direction = ListSortDirection.Descending;
            RoleCollectionView.SortDescriptions.Add(_sd);
            RoleCollectionView.Refresh();
        }
        SelectedRole = null;
    }

    /// <summary>
    /// Executed when the user logs out.
    /// </summary>
    protected override void OnLogout()
    {
        base.OnLogout();
        Reset();
    }

    private void ExecuteSortCommand()
    {
        if (RoleCollectionView == null)
        {
            return;
        }
        RoleCollectionView.SortDescriptions.Clear();
        // The direction toggles on each call, starting from descending. The first press gives
        // ascending, and the second gives descending again.
        _sd.Direction = _sd.Direction == ListSortDirection.Descending ? ListSortDirection.Ascending : ListSortDirection.Descending;
        RoleCollectionView.SortDescriptions.Add(_sd);
        RoleCollectionView.Refresh();
    }
}

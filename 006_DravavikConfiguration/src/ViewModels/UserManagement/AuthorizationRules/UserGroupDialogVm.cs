/*
 * Backs a dialog that lists user groups as selectable items, with a name filter, a select-all
 * switch and a running count of selected items. LoadUserGroup wraps each UserGroupInfo in a
 * SelectableVm, subscribes to its PropertyChanged and publishes a default collection view over the
 * list. Setting FilterText rebuilds that view from a filtered copy. Each item selection change
 * reaches UserGroupo_PropertyChanged, which recomputes HasSelected and SelectedItemsCount and,
 * unless SelectAllResource is running, the SelectAll state. Dispose and OnLogout both end in
 * Reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.UI;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

public class UserGroupDialogVm : LocaleVm
{
    #region Constants and Fields

    protected IDisposable? _disposable;
    /// <summary>
    /// The view may wrap a filtered copy of this list rather than the list itself.
    /// </summary>
    protected List<SelectableVm<UserGroupInfo>> _userGroupCollection = [];

    /// <summary>
    /// Stays true while SelectAllResource changes many items, so the item handler skips recomputing
    /// SelectAll for each one.
    /// </summary>
    protected bool _isIgnorePropertyChange;
    protected bool _selectAll;
    private DelegateCommand? clearFilterTextCommand;
    private string? filterText;
    private bool hasSelected;
    private int selectedItemsCount;
    private ICollectionView? userGroupCollectionView;

    public UserGroupDialogVm()
    {
        Init();
    }

    public DelegateCommand<List<SelectableVm<UserGroupInfo>>> ApplyCommand { get; set; } = null!;

    /// <summary>
    /// Created on first access and then cached; emptying FilterText through its setter restores a
    /// view over the whole list.
    /// </summary>
    public DelegateCommand ClearFilterTextCommand =>
        clearFilterTextCommand ?? (clearFilterTextCommand = new DelegateCommand(() => { FilterText = string.Empty; }));

    public System.Windows.Input.ICommand CloseCommand { get; set; } = null!;

    public string? FilterText
    {
        get => filterText;
        set
        {
            SetProperty(ref filterText, value);
            // A null or whitespace filter uses the whole list; otherwise " adm " is trimmed to
            // "adm" and matches "Admins" ignoring case.
            var list = string.IsNullOrWhiteSpace(FilterText)
                ? _userGroupCollection
                : _userGroupCollection.Where(v =>
                    v.Item.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            UserGroupCollectionView = CollectionViewSource.GetDefaultView(list);
        }
    }

    public bool HasSelected
    {
        get => hasSelected;
        protected set
        {
            if (hasSelected != value)
            {
                SetProperty(ref hasSelected, value);
            }
        }
    }

    public bool SelectAll
    {
        get => _selectAll;
        set
        {
            // Items are changed before the field is stored, so SelectAll notifies after the items
            // have changed.
            SelectAllResource(value);
            SetProperty(ref _selectAll, value);
        }
    }

    public int SelectedItemsCount
    {
        get => selectedItemsCount;
        protected set => SetProperty(ref selectedItemsCount, value);
    }

    public List<SelectableVm<UserGroupInfo>> UserGroupCollection
    {
        get => _userGroupCollection;
        set => SetProperty(ref _userGroupCollection, value);
    }

    public ICollectionView? UserGroupCollectionView
    {
        get => userGroupCollectionView;
        set => SetProperty(ref userGroupCollectionView, value);
    }

    #endregion Constants and Fields


    public void ClearResourceCollection()
    {
        // Unsubscribes every item before clearing, so old items no longer call back into this view
        // model.
        UserGroupCollection?.ForEach(v => { v.PropertyChanged -= UserGroupo_PropertyChanged; });
        _userGroupCollection.Clear();
    }

    #region Public and internal methods

    public virtual void CommandExecuteChange()
    {
        ApplyCommand?.RaiseCanExecuteChanged();
    }

    public override void Dispose()
    {
        // Runs the base first, then empties the list and view, then disposes _disposable if it is
        // set.
        base.Dispose();
        Reset();
        _disposable?.Dispose();
    }

    public void LoadUserGroup(List<UserGroupInfo> userList, string roleId)
    {
        // A null or empty list leaves the current collection and view unchanged.
        if (userList is not null && userList.Any())
        {
            var list = new List<SelectableVm<UserGroupInfo>>();
            // Unless roleId equals this fixed id, any entry whose Id equals it is left out.
            userList = roleId == "00000000-0000-0000-0000-000000000001"
                ? userList
                : userList.Where(u => u.Id != "00000000-0000-0000-0000-000000000001").ToList();


            list.AddRange(userList.Select(k => new SelectableVm<UserGroupInfo>(k)).ToList());

            // The old items are cleared and unsubscribed before the new list is assigned and
            // subscribed.
            ClearResourceCollection();

            UserGroupCollection = list;

            foreach (var item in UserGroupCollection)
            {
                item.PropertyChanged += UserGroupo_PropertyChanged;
            }

            // The new view covers the full list, even if FilterText still holds a value.
            UserGroupCollectionView = CollectionViewSource.GetDefaultView(_userGroupCollection);
        }
    }

    public void ResetSelection()
    {
        // ToList takes a snapshot first, since each IsSelected change runs the item handler.
        UserGroupCollection.Where(v => v.IsSelected).ToList().ForEach(v => v.IsSelected = false);
    }


    public virtual void SelectAllResource(bool value)
    {
        _isIgnorePropertyChange = true;
        // Deselecting always covers the whole list, while selecting with a filter covers only
        // matching names. For example, select-all with filter "adm" marks only the matching
        // groups.
        var list = string.IsNullOrWhiteSpace(FilterText) || value == false
            ? UserGroupCollection
            : UserGroupCollection
                .Where(v => v.Item.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        // The item handler still updates HasSelected and the count for each change, but skips
        // SelectAll while the flag is set.
        list?.ForEach(v => { v.IsSelected = value; });
        CommandExecuteChange();
        _isIgnorePropertyChange = false;
    }

    protected override void OnLogout()
    {
        base.OnLogout();
        Reset();
    }


    #endregion

    #region Private methods

    protected void UserGroupo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsSelected")
        {
            HasSelected = UserGroupCollection.Any(i => i.IsSelected);
            SelectedItemsCount = UserGroupCollection.Count(i => i.IsSelected);
            if (_isIgnorePropertyChange == false)
            {
                // Writes the field directly so the setter does not run SelectAllResource.
                // SelectAll is true when no item in scope is unselected, including when the filter
                // matches nothing.
                _selectAll = !(string.IsNullOrWhiteSpace(FilterText)
                    ? UserGroupCollection.Any(d => !d.IsSelected)
                    : UserGroupCollection.Where(v => v.Item.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList()
                        .Any(d => !d.IsSelected));
                RaisePropertyChanged(nameof(SelectAll));
                CommandExecuteChange();
            }
        }
    }

    private void Reset()
    {
        UserGroupCollection.Clear();
        UserGroupCollectionView = null;
    }

    #endregion
}

/*
 * Drives a user picker dialog. InitUser builds UserVm rows from the generic service's account list
 * and hands each row this dialog's selection commands. It also filters the rows through a
 * collection view visitor using FilterText. LoadModel marks the rows named by saved targets, or
 * flags "all users" when none are given. GetSelectedUser reports the ticked rows.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public class UsersListDialogVm : LocaleVm
    {
        private IGenericService _genericService;
        private IRulesService _rulesService;
        private List<UserVm> _userList;
        private ICollectionViewVisitor<UserVm> _userListVisitor;
        private bool _isAllSelected = false;
        private string _filterText;
        private ICommand _clearCommand;
        private bool _isAllUsersSelected;
        private ICollectionView _collectionView;
        private ICommand _selectUserCommand;
        private ICommand _selectCommand;

        public UsersListDialogVm(IRulesService rulesService, IGenericService genericService)
        {
            _genericService = genericService;
            _rulesService = rulesService;
        }

        public bool IsAllSelected
        {
            get => _isAllSelected;
            set => SetProperty(ref _isAllSelected, value, () =>
            {
                // This uses _userList without a null check, so it needs InitUser to have built the
                // list first.
                _userList.ForEach(item => { item.IsSelected = _isAllSelected; });
            });
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                SetProperty(ref _filterText, value);
                // Before InitUser there is no visitor, so changing the text does nothing. Errors
                // from reapplying the filter are swallowed.
                UserMarkAndApply();
            }
        }

        public ICommand ClearFilterTextCommand =>
               _clearCommand ?? (_clearCommand = new DelegateCommand(() =>
               {
                   FilterText = string.Empty;
               }));

        private async void UserMarkAndApply()
        {
            try
            {
                if (_userListVisitor != null)
                {
                    await _userListVisitor.MarkAndApply();
                }
            }
            catch (Exception)
            {
            }
        }

        public async void InitUser()
        {
            try
            {
                // The list is assigned before the first await, so a caller of this async void
                // method can use LoadModel straight away. If building the list or applying the
                // filter throws, the exception is swallowed and CollectionView stays unset.
                _userList = _genericService.UserAccountList?.Select(v =>
                {
                    return new UserVm(v)
                    {
                        SelectCommand = this.SelectCommand,
                        SelectSingleUserCommand = this.SelectSingleUserCommand
                    };
                }).ToList();
                _userListVisitor = new CollectionViewVisitor<UserVm>(_userList, IsValid);
                await _userListVisitor.MarkAndApply();
                CollectionView = _userListVisitor.CollectionView;
            }
            catch (Exception)
            {
            }
        }

        private bool IsValid(UserVm user)
        {
            // A blank filter accepts every user. Otherwise the user's Name must contain the
            // trimmed text, ignoring case.
            return string.IsNullOrWhiteSpace(FilterText) || user.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public bool IsAllUsersSelected
        {
            get => _isAllUsersSelected;
            set
            {
                SetProperty(ref _isAllUsersSelected, value);

                // "All users" is expressed as no individual row being ticked, so turning it on
                // clears every row.
                if (_isAllUsersSelected)
                {
                    _userList?.ForEach(v => v.IsSelected = false);
                }
            }
        }

        public ICollectionView CollectionView
        {
            get => _collectionView;
            set => SetProperty(ref _collectionView, value);
        }

        public void LoadModel(List<Targets> targets)
        {
            // Null or empty targets mean all users. Otherwise only rows whose Name equals some
            // TargetValue are ticked, and rows already ticked stay ticked.
            IsAllUsersSelected = targets?.Any() != true;
            if (targets != null && !IsAllUsersSelected)
            {
                _userList?.Where(v => targets.Any(t => t.TargetValue == v.Name)).ToList().ForEach(s => { s.IsSelected = true; });
            }
        }

        public ICommand SelectSingleUserCommand =>
               _selectUserCommand ?? (_selectUserCommand = new DelegateCommand<UserVm>(ExecuteSelectUserCommand));

        private void ExecuteSelectUserCommand(UserVm userInfo)
        {
            // Single-user selection: clearing IsAllSelected unticks every row through its
            // callback, the other branch unticks them directly, and then only the chosen user is
            // ticked.
            if (IsAllSelected)
            {
                IsAllSelected = false;
            }
            else
            {
                _userList?.ForEach(item => { item.IsSelected = false; });
            }
            userInfo.IsSelected = true;
        }

        public ICommand SelectCommand =>
               _selectCommand ?? (_selectCommand = new DelegateCommand<UserVm>(ExecuteSelectCommand));

        private static void ExecuteSelectCommand(UserVm vm)
        {
            vm.IsSelected = !vm.IsSelected;
        }

        public List<UserVm> GetSelectedUser()
        {
            // Returns null before InitUser has built the list.
            return _userList?.Where(v => v.IsSelected)?.ToList();
        }

        public ICommand CancelCommand { get; set; }
        public ICommand ApplyCommand { get; set; }
    }

    public class UserVm : ChangeNotifier, ISupportLazyLoading
    {
        public UserVm(UserAccount m)
        {
            Id = m.Id;
            // Falls back to FirstName when there are no Credentials or the username is null.
            Name = m.Credentials?.Username ?? m.FirstName;
        }

        public bool IsMarked { get; set; }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public ICommand SelectSingleUserCommand { get; set; }
        public ICommand SelectCommand { get; set; }
    }
}

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels
{
    /// <summary>
    /// Base of the configuration pages that show a filterable list of items beside the details of
    /// the selected one. The page adds items through AddItemCommand and removes them through
    /// RemoveItemCommand, which usually asks first in _confirmationDialogVm.
    /// </summary>
    public class NavigationBaseVm<T> : ConfigSectionBaseVm where T : ChangeNotifier, INavigationalItem
    {
        protected ObservableCollection<T> _itemsCollection = new ObservableCollection<T>();
        private ICollectionView _itemCollectionView;
        private string _filterText;
        private T _selectedItem;
        private DelegateCommand _addItemCommand;
        private DelegateCommand<INavigationalItem> _removeItemCommand;
        private ICommand _dialogYesCommand;
        private ICommand _dialogNoCommand;

        /// <summary>
        /// Confirmation asked before a removal. Its Yes and No buttons run ExecuteDialogYesCommand
        /// and ExecuteDialogNoCommand; pages set its Content, and may replace it.
        /// </summary>
        protected DialogVm _confirmationDialogVm;

        public NavigationBaseVm()
        {
            _confirmationDialogVm = new DialogVm()
            {
                Margin = new System.Windows.Thickness(0, 200, 0, 0),
                Width = 400,
                Height = 200,
                Content = new AlertVm(),
                ShowHeader = true,
                Header = _localeService.GetLocaleString("confirmHeader"),
                OkCommand = DialogYesCommand,
                CancelCommand = DialogNoCommand
            };
        }

        public ObservableCollection<T> ItemsCollection => _itemsCollection;

        public ICollectionView ItemCollectionView
        {
            get => _itemCollectionView;
            set => SetProperty(ref _itemCollectionView, value);
        }

        /// <summary>
        /// The pages' ItemCollectionView filters read this text; a change applies it at once.
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value, () => ItemCollectionView?.Refresh());
        }

        public T SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value, () => OnSelectionChange(value));
        }

        protected virtual void OnSelectionChange(T t)
        {
            OnSelectedItemChanged();
        }

        protected virtual void OnSelectedItemChanged()
        {
        }

        public DelegateCommand AddItemCommand => _addItemCommand ??= new DelegateCommand(ExecuteAddItemCommand, CanExecuteAddItemCommand);

        protected virtual void ExecuteAddItemCommand()
        {
        }

        protected virtual bool CanExecuteAddItemCommand()
        {
            return true;
        }

        /// <summary>
        /// An item's own remove button passes the item; the page's remove button passes null, which
        /// the pages read as their current selection.
        /// </summary>
        public DelegateCommand<INavigationalItem> RemoveItemCommand => _removeItemCommand ??=
            new DelegateCommand<INavigationalItem>(ExecuteRemoveItemCommand, CanExecuteRemoveItemCommand);

        protected virtual void ExecuteRemoveItemCommand(INavigationalItem selected)
        {
        }

        protected virtual bool CanExecuteRemoveItemCommand(INavigationalItem selected)
        {
            return true;
        }

        public ICommand DialogYesCommand => _dialogYesCommand ??= new DelegateCommand(ExecuteDialogYesCommand);

        public ICommand DialogNoCommand => _dialogNoCommand ??= new DelegateCommand(ExecuteDialogNoCommand);

        protected virtual void ExecuteDialogYesCommand()
        {
            HideDialog(_confirmationDialogVm);
        }

        protected virtual void ExecuteDialogNoCommand()
        {
            HideDialog(_confirmationDialogVm);
        }
    }
}

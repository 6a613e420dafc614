/*
 * Keeps a list of view resources that can be filtered by text and selected one at a time. Load
 * stores the list, gives every item the shared select command, and builds the default collection
 * view on the UI dispatcher, whose filter reads FilterText. Each change to FilterText refreshes
 * that view so the filter runs again. Cleanup empties the list and resets the text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Resources.Views;


namespace Dravavik.Configuration.ViewModels.Resources.Tours;

internal class ViewFilterCollection : LocaleVm
{
  private string _filterText;
  private DelegateCommand<ConfigViewResourceVm> _itemSelectCommand;
  private ICommand _clearFilterTextCommand;

  private List<ConfigViewResourceVm> _viewResourceVms;
  private ICollectionView _viewDataCollectionView;


  public string FilterText
  {
    get => _filterText;

    set
    {
      // The view is created later on the dispatcher, so it can still be null here, and the refresh
      // is then skipped.
      SetProperty(ref _filterText, value,
        () => { ViewDataCollectionView?.Refresh(); });
    }
  }

  public DelegateCommand<ConfigViewResourceVm> ItemSelectCommand =>
    _itemSelectCommand ?? (_itemSelectCommand = new DelegateCommand<ConfigViewResourceVm>(ExecuteItemSelectCommand));

  private void ExecuteItemSelectCommand(ConfigViewResourceVm vm)
  {
    // Clears every item before selecting the new one, so at most one stays selected.
    ViewResourceVms.ForEach(v => v.IsSelected = false);
    vm.IsSelected = true;
  }

  public ICommand ClearFilterTextCommand =>
    _clearFilterTextCommand ?? (_clearFilterTextCommand = new DelegateCommand(() => { FilterText = string.Empty; }));

  public List<ConfigViewResourceVm> ViewResourceVms
  {
    get => _viewResourceVms;

    set => SetProperty(ref _viewResourceVms, value);
  }

  public ICollectionView ViewDataCollectionView
  {
    get => _viewDataCollectionView;

    set => SetProperty(ref _viewDataCollectionView, value);
  }

  public void Load(List<ConfigViewResourceVm> viewResourceVms)
  {
    ViewResourceVms = viewResourceVms;
    viewResourceVms.ForEach(v => v.SelectItemCommand = ItemSelectCommand);
    // With no Application.Current, the view and its filter are never created.
    Application.Current?.Dispatcher.InvokeAsync(() =>
    {
      ViewDataCollectionView = CollectionViewSource.GetDefaultView(viewResourceVms);
      // The match is case-sensitive and ordinal, so "Ab" matches "Abc" but not "abc", and a null
      // filter lets every item through.
      ViewDataCollectionView.Filter = o => o is ConfigViewResourceVm resourceVm && resourceVm.Name.Contains(FilterText ?? string.Empty);
    });
  }

  internal void Cleanup()
  {
    // This empties the same list instance given to Load, so the caller's list is cleared too.
    ViewResourceVms?.Clear();
    FilterText = string.Empty;
  }
}

/*
 * Base view model for resource-picker dialogs: derived classes feed ResourceCollection, and this
 * class keeps a filtered, sortable view of it, tracks how many rows are selected and keeps the
 * SelectAll checkbox consistent with the rows and the filter text. Assigning ResourceCollection
 * schedules a rebuild of the collection view on the UI dispatcher, filter changes re-apply it, and
 * each row's IsSelected change flows through ResourceDialogVm_PropertyChanged into
 * ProcessSelectionChange. Bulk selection methods raise _isIgnorePropertyChange so that per-row
 * events do not recompute SelectAll until the batch ends. Dispose and logout unhook rows, clear
 * the lists and release the stream subscription and the view visitor.
 */
using Prism.Commands;
using Prism.Ioc;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Services;

namespace Dravavik.Common.UI.ViewModels;

public class BaseResourceDialogVm : LocaleVm
{
    protected IResourceVmFactory _resourceVmFactory;
    protected bool _isIgnorePropertyChange = false;
    protected IResourceService _resourceService;
    public DelegateCommand<List<SelectableVm<ResourceVm>>> AddCommand { get; set; }
    public DelegateCommand<List<SelectableVm<ResourceVm>>> AddAndCloseCommand { get; set; }
    public DelegateCommand CloseCommand { get; set; }
    private string _addCaptionKey;
    public string AddCaptionKey
    {
        get { return _addCaptionKey; }
        set
        {
            SetProperty(ref _addCaptionKey, value, nameof(AddCaptionKey));
        }
    }

    private string _addCloseCaptionKey;
    public string AddCloseCaptionKey
    {
        get { return _addCloseCaptionKey; }
        set
        {
            SetProperty(ref _addCloseCaptionKey, value, nameof(AddCloseCaptionKey));
        }
    }

    private string _cancelCaptionKey;
    public string CancelCaptionKey
    {
        get { return _cancelCaptionKey; }
        set
        {
            SetProperty(ref _cancelCaptionKey, value, nameof(CancelCaptionKey));
        }
    }

    /// <summary>
    /// Row filter for the view: an empty filter accepts every row; otherwise the resource name must
    /// contain the filter text, ignoring case, so "cam" matches "Camera1".
    /// </summary>
    private bool IsValid(SelectableVm<ResourceVm> vm) => string.IsNullOrEmpty(FilterText) || vm.Item.ResourceModel.Name.Contains(FilterText, StringComparison.OrdinalIgnoreCase);
    protected ICollectionViewVisitor<SelectableVm<ResourceVm>> _collectionViewVisitor;
    protected IDisposable _disposable;

    public BaseResourceDialogVm(IResourceService resourceService)
    {
        _resourceService = resourceService;
        // The factory is taken from the Prism container locator, not from the constructor, so the
        // container must be set up before any dialog is built.
        _resourceVmFactory = ContainerLocator.Container.Resolve<IResourceVmFactory>();
        Init();
        CancelCaptionKey = "cancel";
        AddCloseCaptionKey = "Add and Close";
        AddCaptionKey = "Add";
    }

    protected List<ResourceVm> _resourceList;
    private List<SelectableVm<ResourceVm>> _resourceCollection = new();
    public List<SelectableVm<ResourceVm>> ResourceCollection
    {
        get { return _resourceCollection; }
        set
        {
            SetProperty(ref _resourceCollection, value, () =>
            {
                // The view is rebuilt asynchronously on the UI dispatcher. With no running
                // Application, no rebuild happens.
                System.Windows.Application.Current?.Dispatcher?.InvokeAsync(OnResourceCollectionChange);
            }, nameof(ResourceCollection));
        }
    }
    /// <summary>
    /// Disposes the previous visitor before creating one over the current list with IsValid as
    /// filter, then publishes its view and applies the filter.
    /// </summary>
    protected virtual void OnResourceCollectionChange()
    {
        _collectionViewVisitor?.Dispose();
        _collectionViewVisitor = new CollectionViewVisitor<SelectableVm<ResourceVm>>(_resourceCollection, IsValid);
        ResourceCollectionView = _collectionViewVisitor.CollectionView;
        MarkAndApply();
    }

    private ICommand _sortCommand;
    public ICommand SortCommand => _sortCommand ?? (_sortCommand = new DelegateCommand(ExecuteSortCommand));
    private void ExecuteSortCommand()
    {
        _collectionViewVisitor.ApplySorting("Item.Name");
    }

    private string _filterText;
    public string FilterText
    {
        get { return _filterText; }
        set
        {
            SetProperty(ref _filterText, value, OnFilterTextChange);
        }
    }
    /// <summary>
    /// After the view is re-filtered, the selection state is recomputed so that SelectAll reflects
    /// only the rows that match the new text.
    /// </summary>
    protected virtual void OnFilterTextChange()
    {
        MarkAndApply();
        ProcessSelectionChange();
    }
    private void MarkAndApply()
    {
        _collectionViewVisitor?.MarkAndApply();
    }

    private System.ComponentModel.ICollectionView _resourceCollectionView;
    public System.ComponentModel.ICollectionView ResourceCollectionView
    {
        get { return _resourceCollectionView; }
        set { SetProperty(ref _resourceCollectionView, value, "ResourceCollectionView"); }
    }

    private int _selectedItemsCount;
    public int SelectedItemsCount
    {
        get { return _selectedItemsCount; }
        protected set { SetProperty(ref _selectedItemsCount, value); }
    }

    private bool _hasSelected;
    public bool HasSelected
    {
        get { return _hasSelected; }
        protected set
        {
            if (_hasSelected != value)
            {
                SetProperty(ref _hasSelected, value);
            }
        }
    }

    protected bool _selectAll = false;
    public bool SelectAll
    {
        get => _selectAll;
        set
        {
            SetProperty(ref _selectAll, value);
            SelectAllResource(value);
        }
    }

    /// <summary>
    /// Selecting with a non-blank filter marks only rows whose name contains the trimmed text, but
    /// deselecting clears every row. For example, with filter "cam" and rows Cam1 and Door,
    /// checking selects only Cam1, while unchecking clears both.
    /// </summary>
    public virtual void SelectAllResource(bool value)
    {
        _isIgnorePropertyChange = true;
        var items = (string.IsNullOrWhiteSpace(FilterText) || !value) ? ResourceCollection : ResourceCollection.Where(v => v.Item.ResourceModel.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        items?.ForEach(v =>
        {
            v.IsSelected = value;
        });
        _isIgnorePropertyChange = false;
        ProcessSelectionChange();
    }

    /// <summary>
    /// The flag only stops SelectAll from being recomputed. The row's own event still updates
    /// SelectedItemsCount and HasSelected.
    /// </summary>
    public virtual void MarkResourceSelection(string id, bool value)
    {
        _isIgnorePropertyChange = true;
        var resource = ResourceCollection.FirstOrDefault(v => v.Item.Id == id);
        resource.IsSelected = value;
        _isIgnorePropertyChange = false;
    }

    protected override void OnLogout()
    {
        base.OnLogout();
        Reset();
    }

    /// <summary>
    /// Empties the lists in place and clears the bound view on the dispatcher thread.
    /// </summary>
    private void Reset()
    {
        _resourceList.Clear();
        ResourceCollection.Clear();
        System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
        {
            _ = ResourceCollectionView = null;
        });
    }

    public void ResetSelection()
    {
        _isIgnorePropertyChange = true;
        ResourceCollection.Where(v => v.IsSelected).ToList().ForEach(v =>
        {
            v.IsSelected = false;
        });
        _isIgnorePropertyChange = false;
        ProcessSelectionChange();
    }

    public void ClearResourceCollection()
    {
        if (_resourceCollection != null && _resourceCollection.Any())
        {
            // A copy is used to detach the row handlers before the original list object is
            // cleared.
            List<SelectableVm<ResourceVm>> itemSource = new(_resourceCollection);
            itemSource.ForEach(v => v.PropertyChanged -= ResourceDialogVm_PropertyChanged);
            _resourceCollection.Clear();
        }
    }

    /// <summary>
    /// Shared handler attached to every row. Only IsSelected changes matter here.
    /// </summary>
    protected void ResourceDialogVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SelectableVm<ResourceVm>.IsSelected))
            ProcessSelectionChange();
    }

    /// <summary>
    /// The count and HasSelected are always refreshed. SelectAll is recomputed only when no bulk
    /// operation is running.
    /// </summary>
    protected void ProcessSelectionChange()
    {
        SelectedItemsCount = ResourceCollection.Count(i => i.IsSelected == true);
        HasSelected = SelectedItemsCount > 0;
        if (!_isIgnorePropertyChange)
        {
            // Writes the field instead of the SelectAll setter, because the setter would call
            // SelectAllResource and change the rows again. With filter "cam", Cam1 selected and
            // Cam2 not, SelectAll becomes false; an empty list also gives false.
            if (string.IsNullOrWhiteSpace(FilterText))
                _selectAll = ResourceCollection.Count > 0 && !ResourceCollection.Any(d => !d.IsSelected);
            else
            {
                var items = ResourceCollection.Where(v => v.Item.ResourceModel.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                _selectAll = items.Count > 0 && !items.Any(d => !d.IsSelected);
            }
            RaisePropertyChanged(nameof(SelectAll));
        }
    }

    private DelegateCommand _clearCommand;
    public DelegateCommand ClearFilterTextCommand => _clearCommand ?? (_clearCommand = new DelegateCommand(() => FilterText = string.Empty));

    public virtual void CommandExecuteChange()
    {
        AddCommand?.RaiseCanExecuteChanged();
    }
    public override void Dispose()
    {
        base.Dispose();
        ClearResourceCollection();
        Reset();
        _disposable?.Dispose();
        // The visitor is released on the dispatcher, the same thread on which
        // OnResourceCollectionChange creates it.
        System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
        {
            _collectionViewVisitor?.Dispose();
        });
    }
}

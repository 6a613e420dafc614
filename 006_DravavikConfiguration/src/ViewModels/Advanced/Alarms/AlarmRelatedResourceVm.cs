/*
 * Drives a multi-choice picker of related resources with a text filter. LoadRelatedResources moves
 * the IsSelected subscription to the new list and preselects the items whose Ids appear in the
 * given string array. It then builds a filtered collection view and registers the selection as the
 * change baseline. Each later IsSelected change rebuilds SelectedRelatedResources from the list
 * and refreshes the summary text.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Configuration.ViewModels.Advanced.Actions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms;

public class AlarmRelatedResourceVm : ChangeNotifier {
    private DelegateCommand _clearFilterTextCommand;
    private string _relatedResDisplayText;

    private ICollectionViewVisitor<ItemVm> _collectionViewVisitor;
    private string _filterText = string.Empty;
    private bool _ignorePropChange;
    private List<ItemVm> _relatedResourceList;
    private ICollectionView _resourceCollectionView;
    private ObservableCollection<ItemVm> _selectedRelatedResources;

    public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??= new DelegateCommand(ExecuteClearFilterText);
    public string FilterText {
        get => _filterText;
        set => SetProperty(ref _filterText, value, ResourceMarkAndApply);
    }

    public string RelatedResDisplayText {
        // Falls back to the locale's prompt while no text has been set, so the prompt shows before
        // the first load.
        get => _relatedResDisplayText ?? _localeService.GetLocaleString(ResourceKeys.SelectRelatedResources);
        set => SetProperty(ref _relatedResDisplayText, value);
    }
    public List<ItemVm> RelatedResourceList {
        get => _relatedResourceList;
        set => SetProperty(ref _relatedResourceList, value);
    }
    public ICollectionView ResourceCollection {
        get => _resourceCollectionView;
        set => SetProperty(ref _resourceCollectionView, value);
    }
    public ObservableCollection<ItemVm> SelectedRelatedResources {
        get => _selectedRelatedResources;
        set => SetProperty(ref _selectedRelatedResources, value);
    }

    public void LoadRelatedResources(List<ItemVm> resourceList, string[] relatedResources) {
        _ignorePropChange = true;
        RelatedResourceList?.ForEach(v => {
            v.PropertyChanged -= RelatedResource_PropertyChanged;
            v.IsSelected = false;
        });
        _ignorePropChange = false;

        resourceList?.ForEach(v => v.PropertyChanged += RelatedResource_PropertyChanged);

        RelatedResourceList = resourceList;
        // Ids are compared as strings. A null array or null list gives an empty selection, and
        // order follows the resource list, not the array.
        SelectedRelatedResources = new ObservableCollection<ItemVm>(RelatedResourceList?.ToList()
        .Where(v => relatedResources?.Any(vv => vv == v.Id.ToString()) == true).ToList() ?? []);

        // Items are marked while the flag is set, so the handler does not replace the collection
        // just built.
        _ignorePropChange = true;
        SelectedRelatedResources.ToList().ForEach(v => v.IsSelected = true);
        _ignorePropChange = false;

        _collectionViewVisitor?.Dispose();
        _collectionViewVisitor = new CollectionViewVisitor<ItemVm>(RelatedResourceList, IsValid);
        ResourceCollection = _collectionViewVisitor.CollectionView;
        // This call is not awaited, so the view may finish filtering after the summary text is
        // set.
        ResourceMarkAndApply();

        // With three matches the text is "3", a space, then ResourceKeys.Selected; with none it is
        // the locale prompt.
        RelatedResDisplayText = SelectedRelatedResources?.Count > 0 ? $"{SelectedRelatedResources.Count} {ResourceKeys.Selected}" : _localeService.GetLocaleString(ResourceKeys.SelectRelatedResources);
        RegisterChanges();
        RegisterCollection(SelectedRelatedResources, false);
    }

    internal void Reset() {
        FilterText = string.Empty;
        ClearRegistries();
        ResetChangeStatus();
    }

    private void ExecuteClearFilterText() {
        FilterText = string.Empty;
    }

    private bool IsValid(ItemVm vm) {
        return string.IsNullOrWhiteSpace(FilterText) || vm.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private void RegisterChanges() {
        var selected = SelectedRelatedResources;
        // Compares references, not contents. Every run of the handler creates a new collection, so
        // a change is reported even if the same items end up selected.
        RegisterProp("SelectedRelatedResources", () => !ReferenceEquals(SelectedRelatedResources, selected));
    }

    private void RelatedResource_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (_ignorePropChange || e.PropertyName != "IsSelected") return;

        _ignorePropChange = true;
        // The selection is rebuilt from the whole list rather than adjusted, so it matches the
        // items' current flags in list order.
        SelectedRelatedResources = new ObservableCollection<ItemVm>(RelatedResourceList.Where(v => v.IsSelected)
        .ToList());
        RelatedResDisplayText = SelectedRelatedResources?.Count > 0 ? $"{SelectedRelatedResources.Count} {ResourceKeys.Selected}" : _localeService.GetLocaleString(ResourceKeys.SelectRelatedResources);
        _ignorePropChange = false;
    }

    /// <summary>
    /// Fire-and-forget so it can serve as the FilterText change callback. It does nothing before
    /// the visitor exists and catches any exception from MarkAndApply.
    /// </summary>
    private async void ResourceMarkAndApply() {
        try {
            if (_collectionViewVisitor != null)
                await _collectionViewVisitor.MarkAndApply();
        } catch (Exception) {
        }
    }
}

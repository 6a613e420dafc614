/*
 * Drives a capped multi-choice picker of resources for an alarm rule, with a text filter and
 * change tracking. LoadResources resets tracking, swaps the item list and its IsSelected
 * subscription, and preselects resources that are sources of the rule's events. It also loads
 * SerialState extra data into them and builds a filtered view. Each later IsSelected change
 * rebuilds SelectedResources, re-registers the selected items, notifies OnSelectedChanged and then
 * enforces the cap.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Configuration.ViewModels.Resources;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms;

public class AlarmResourceVm : ChangeNotifier {
    private string _resourceDisplayText;
    private bool _ignorePropChange;
    private List<ResourceItem> _selectedResources;
    private DelegateCommand _clearFilterTextCommand;

    private ICollectionViewVisitor<ResourceItem> _collectionViewVisitor;
    private ICollectionView _resourceCollectionView;
    private ObservableCollection<ResourceItem> _resourceList = [];
    private string _filterText = string.Empty;

    public AlarmResourceVm() {
        TrackErrors = true;
    }

    public ICommand OnSelectedChanged { get; set; }

    public string ResourceDisplayText {
        get => _resourceDisplayText ?? _localeService.GetLocaleString(ResourceKeys.SelectResources);
        set => SetProperty(ref _resourceDisplayText, value);
    }

    public ObservableCollection<ResourceItem> ResourceList {
        get => _resourceList;
        set => SetProperty(ref _resourceList, value);
    }
    public List<ResourceItem> SelectedResources {
        get => _selectedResources;
        set => SetProperty(ref _selectedResources, value);
    }

    public void LoadResources(List<ResourceItem> resourceList, List<EventCondition> ruleEventList = null) {
        // Reset runs first, so the filter, registries and change status from an earlier load do
        // not carry over.
        Reset();
        _ignorePropChange = true;
        RegisterCollection(ResourceList, true);
        ResourceList?.ToList().ForEach(v => {
            v.PropertyChanged -= Rvm_PropertyChanged;
            v.IsSelected = false;
        });
        _ignorePropChange = false;

        resourceList?.ForEach(v => {
            v.PropertyChanged += Rvm_PropertyChanged;
        });

        // The list is copied into a new ObservableCollection. A null input gives an empty list,
        // and later edits to the caller's list are not seen here.
        ResourceList = new ObservableCollection<ResourceItem>(resourceList ?? []);
        RegisterCollection(ResourceList, false);
        _ignorePropChange = true;
        // A resource is preselected when any rule event has its ResourceId as SourceId; with no
        // events nothing is selected.
        SelectedResources = new List<ResourceItem>(ResourceList.ToList().Where(v => ruleEventList?.Any(a => a.SourceId == v.ResourceId) == true).ToList());
        SelectedResources.ToList().ForEach(v => {
            v.IsSelected = true;
            RegisterObject(v, true);
            // Only SerialState events whose source is this resource load their extra data into it.
            ruleEventList?.Where(s => s.EventType == EventType.SerialState && s.SourceId == v.ResourceId).ToList().ForEach(r => {
                v.LoadModel(r.ExtraDataXml);
            });
            RegisterObject(v, false);
            // Called only after the model data is loaded, so the item's tracking starts from the
            // loaded state.
            v.RegisterChanges();
        });

        _collectionViewVisitor?.Dispose();
        _collectionViewVisitor = new CollectionViewVisitor<ResourceItem>(ResourceList.ToList(), IsValid);
        ResourceCollection = _collectionViewVisitor.CollectionView;
        ResourceMarkAndApply();
        ResourceDisplayText = !(SelectedResources?.Count > 0) ? _localeService.GetLocaleString(ResourceKeys.SelectResources) : $"{SelectedResources?.Count} {ResourceKeys.Selected}";
        RegisterChanges();
        // The flag stays set until after the command runs, so IsSelected changes made during it
        // are not handled here.
        OnSelectedChanged?.Execute(nameof(AlarmResourceVm));
        _ignorePropChange = false;
    }

    /// <summary>
    /// Caps the selection at five. When it reaches six, the given resource is unselected while the
    /// flag is set and the selection is rebuilt, so a sixth click leaves five. The summary text is
    /// refreshed in every case.
    /// </summary>
    public void ResetMaxSelection(ResourceItem resource) {
        if (SelectedResources.Count > 5) {
            _ignorePropChange = true;
            resource.IsSelected = false;
            _ignorePropChange = false;
            SelectedResources = ResourceList?.Where(v => v.IsSelected).ToList();
            RegisterSelection();
        }

        ResourceDisplayText = SelectedResources is { Count: > 0 } ? $"{SelectedResources.Count} {ResourceKeys.Selected}" : _localeService.GetLocaleString(ResourceKeys.SelectResources);
    }

    internal void Reset() {
        FilterText = string.Empty;
        ClearRegistries();
        ResetChangeStatus();
        // Each selected item's own change status is reset too, not just this object's.
        SelectedResources?.ForEach(v => {
            v.ResetChangeStatus();
        });
    }

    private void RegisterChanges() {
        var selected = SelectedResources;
        // Compares references, so any rebuild of SelectedResources counts as a change even when it
        // holds the same items.
        RegisterProp(nameof(SelectedResources), () => !ReferenceEquals(SelectedResources, selected));
    }

    public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??= new DelegateCommand(ExecuteClearFilterText);

    public string FilterText {
        get => _filterText;
        set => SetProperty(ref _filterText, value, ResourceMarkAndApply);
    }

    public ICollectionView ResourceCollection {
        get => _resourceCollectionView;
        set => SetProperty(ref _resourceCollectionView, value);
    }

    private void ExecuteClearFilterText() {
        FilterText = string.Empty;
    }

    private bool IsValid(ResourceItem vm) {
        // A blank filter passes every item. Otherwise the trimmed text must appear in the name,
        // ignoring case.
        return string.IsNullOrWhiteSpace(FilterText) || vm.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Fire-and-forget so it can serve as the FilterText callback. It does nothing before the
    /// visitor exists.
    /// </summary>
    private async void ResourceMarkAndApply() {
        try {
            if (_collectionViewVisitor != null)
                await _collectionViewVisitor.MarkAndApply();
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Re-registers every currently selected item and calls its RegisterChanges, the same steps
    /// LoadResources runs per item.
    /// </summary>
    private void RegisterSelection() {
        SelectedResources?.ToList().ForEach(v => {
            RegisterObject(v, true);
            RegisterObject(v, false);
            v.RegisterChanges();
        });
    }

    private void Rvm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (_ignorePropChange || e.PropertyName != nameof(ResourceItem.IsSelected)) return;

        var rvm = sender as ResourceItem;
        _ignorePropChange = true;
        SelectedResources = ResourceList?.Where(v => v.IsSelected).ToList() ?? [];
        RegisterSelection();
        _ignorePropChange = false;
        // This runs before ResetMaxSelection, so the command sees the selection before a sixth
        // item is undone.
        OnSelectedChanged?.Execute(nameof(AlarmResourceVm));
        ResetMaxSelection(rvm);
    }
}

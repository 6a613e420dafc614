/*
 * Drives a single-choice procedure picker with a text filter. LoadProcedure swaps in a new item
 * list, moves the IsSelected subscription to it and builds a filtered collection view.
 * LoadSelectedProcedure then marks the stored choice and records its text as the baseline. After
 * that, each IsSelected change runs V_PropertyChanged, which keeps at most one item selected.
 */
using System.ComponentModel;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Services;
using Dravavik.Configuration.ViewModels.Advanced.Actions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms;

public class AlarmProcedureVm : ChangeNotifier {
    private string _procedureDisplayText;
    private DelegateCommand _clearFilterTextCommand;

    private ICollectionViewVisitor<ItemVm> _collectionViewVisitor;
    /// <summary>
    /// Shared by all three update paths; while it is set, V_PropertyChanged ignores the changes
    /// this class makes itself.
    /// </summary>
    private bool _ignorePropChange;
    private string _filterText = string.Empty;
    private List<ItemVm> _procedureList;
    private ItemVm _procedures;
    private ICollectionView _resourceCollectionView;

    public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??= new DelegateCommand(ExecuteClearFilterText);

    public string FilterText {
        get => _filterText;
        set => SetProperty(ref _filterText, value, () => { _ = ResourceMarkAndApply(); });
    }

    public ICollectionView ProcedureCollection {
        get => _resourceCollectionView;
        set => SetProperty(ref _resourceCollectionView, value);
    }

    public string ProcedureDisplayText {
        get => _procedureDisplayText;
        set => SetProperty(ref _procedureDisplayText, value);
    }

    public List<ItemVm> ProcedureList {
        get => _procedureList;
        set => SetProperty(ref _procedureList, value);
    }

    public ItemVm SelectedProcedure {
        get => _procedures;
        set => SetProperty(ref _procedures, value);
    }

    public async Task LoadProcedure(List<ItemVm> procedureList) {
        _ignorePropChange = true;
        ProcedureList?.ForEach(v => {
            v.PropertyChanged -= V_PropertyChanged;
            v.IsSelected = false;
        });
        _ignorePropChange = false;

        procedureList?.ForEach(v => v.PropertyChanged += V_PropertyChanged);

        ProcedureList = procedureList;
        _collectionViewVisitor?.Dispose();
        _collectionViewVisitor = new CollectionViewVisitor<ItemVm>(ProcedureList, IsValid);
        var cv = _collectionViewVisitor.CollectionView;
        // The filter is applied before the view is published, so bindings first see the list
        // already filtered.
        await ResourceMarkAndApply();
        ProcedureCollection = cv;
    }

    public void LoadSelectedProcedure(string procedureId) {
        // Ids are compared as strings. A null list or no match leaves SelectedProcedure null and
        // shows the locale's select-procedure prompt.
        var selected = ProcedureList?.FirstOrDefault(v => v.Id.ToString() == procedureId);
        if (selected != null)
            selected.IsSelected = true;

        SelectedProcedure = selected;
        _ignorePropChange = true;
        ProcedureDisplayText = selected == null
            ? _localeService.GetLocaleString(ResourceKeys.SelectProcedure)
            : selected.Name ?? string.Empty;
        RegisterChanges();
        _ignorePropChange = false;
    }

    public void Reset() {
        FilterText = string.Empty;
        ClearRegistries();
        ResetChangeStatus();
    }

    private void ExecuteClearFilterText() {
        FilterText = string.Empty;
    }

    /// <summary>
    /// A blank filter passes every item. Otherwise the trimmed text is a case-insensitive substring
    /// test on the name, so " pump " matches "Main Pump".
    /// </summary>
    private bool IsValid(ItemVm vm) {
        return string.IsNullOrWhiteSpace(FilterText) || vm.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Captures the current text; the registered check reports a change once ProcedureDisplayText
    /// differs from it.
    /// </summary>
    private void RegisterChanges() {
        var selected = ProcedureDisplayText;
        RegisterProp(nameof(ProcedureDisplayText), () => ProcedureDisplayText != selected);
    }

    private async Task ResourceMarkAndApply() {
        try {
            if (_collectionViewVisitor != null)
                await _collectionViewVisitor.MarkAndApply();
        } catch (Exception) {
        }
    }

    private void V_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (_ignorePropChange || e.PropertyName != nameof(ItemVm.IsSelected) || sender is not ItemVm rvm) return;

        _ignorePropChange = true;
        // The match also requires rvm.IsSelected, so deselecting the current item sets
        // SelectedProcedure to null.
        SelectedProcedure = ProcedureList?.FirstOrDefault(v => v.Id == rvm.Id && rvm.IsSelected);

        ProcedureDisplayText = rvm is { IsSelected: true }
            ? rvm.Name ?? string.Empty
            : _localeService.GetLocaleString(ResourceKeys.SelectProcedure);

        // Clears every other item while the flag is set, so these changes do not re-enter this
        // handler.
        ProcedureList?.Where(v => v.Id != rvm.Id).ToList().ForEach(p => p.IsSelected = false);
        _ignorePropChange = false;
    }
}

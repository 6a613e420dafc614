/*
 * Shows the tour resources from the resource service as a filterable, checkable list and passes
 * the checked tours to a TourContainerVm that edits and saves them. Resource stream updates
 * rebuild the list while the section is selected and no spinner is shown. Otherwise the rebuild
 * waits for the next Handle call. Authorization streams keep the editor's AllowConfiguration flag
 * and the section error flag in step. Deletes are staged in _itemsToDelete by the remove command
 * and carried out by the confirmation dialog's Yes command. An unsaved new tour carries an empty
 * Guid as its id, and while one exists adding is disabled, and removing it and changing away from
 * it through the selection commands are ignored.
 */
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.ViewModels.Resources.Tours;

/// <summary>
/// Configuration section for tour resources; it owns the tour list, selection state and delete
/// flow, and hands editing and saving to TourContainerVm.
/// </summary>
[SupportedOSPlatform("windows")]
internal class ToursConfigVm : ConfigSectionBaseVm
{
    #region [Properties/Fields]

    private readonly ISystemLogger _logger;
    private readonly ITourConfigService _tourConfigService;
    private readonly IResourceService _resourceService;
    /// <summary>
    /// Holds the three stream subscriptions made in the constructor; they are disposed together in
    /// Dispose.
    /// </summary>
    private readonly CompositeDisposable _compositeDisposable = new();

    /// <summary>
    /// One delete confirmation dialog is reused; ExecuteRemoveTourCommand replaces its Content
    /// before each showing.
    /// </summary>
    private readonly DialogVm _confirmationDialogVm;

    /// <summary>
    /// Filled by ExecuteRemoveTourCommand before the confirmation is shown and read by
    /// ExecuteDialogYesCommand, so Yes must follow a remove request; it stays null until the first
    /// one.
    /// </summary>
    private List<ConfigTourResourceVm>? _itemsToDelete;

    /// <summary>
    /// Permission error dialog, shown whenever a save, add, remove or delete is attempted without
    /// configuration rights.
    /// </summary>
    private readonly DialogVm _alertIconDialogVm;

    /// <summary>
    /// Set when resources change while this section is not selected, so Handle reloads the list on
    /// the next visit instead of every change rebuilding it in the background.
    /// </summary>
    private bool _loadOnHandle;
    private bool _isAdUser;

    /// <summary>
    /// The filter text for all resources
    /// </summary>
    private string? _filterText;

    /// <summary>
    /// The data collection view for all resources
    /// </summary>
    private ICollectionView? _dataCollectionView;

    /// <summary>
    /// Holds the visible View resources; LoadModel refills it, OnLogout cleans it up and Dispose
    /// disposes it.
    /// </summary>
    private ViewFilterCollection _viewFilterCollection = new();

    /// <summary>
    /// SelectedTourResourceVm
    /// </summary>
    private ConfigTourResourceVm? _selectedTourResourceVm;

    /// <summary>
    /// TourResourceVms
    /// </summary>
    private List<ConfigTourResourceVm> _tourResourceVms = [];

    /// <summary>
    /// TourContainerVm
    /// </summary>
    private TourContainerVm _tourContainerVm = null!;

    /// <summary>
    /// ShowGlobalSpinner
    /// </summary>
    private bool _showGlobalSpinner;

    #endregion

    #region [Constructor]

    /// <summary>
    /// Constructor
    /// </summary>
    public ToursConfigVm(
            IResourceService resourceService,
            ITourConfigService tourConfigService,
            ILoggerFactory loggerFactory,
            TourContainerVm tourContainerVm)
    {
        // Section metadata read by the base configuration section to list and place this section.
        DisplayName = "Tours";
        IconKey = ConfigIconKeys.Tours;
        SectionCategory = SectionCategory.Resources;
        Order = 9;
        TrackErrors = true;

        _tourConfigService = tourConfigService;
        _logger = loggerFactory.GetSystemLogger(Modules.ConfigModule);
        _resourceService = resourceService;

        // The editor's save and cancel buttons are bound to this section's own commands rather
        // than commands of its own.
        tourContainerVm.SaveCommand = SaveCommand;
        tourContainerVm.CancelCommand = CancelCommand;
        TourContainerVm = tourContainerVm;

        Init();

        _compositeDisposable.Add(_resourceService.ResourceStream
            .Subscribe(_ =>
            {
                // The spinner is on during Save and deletes, so skipping here keeps a stream
                // update from rebuilding the list in the middle of those operations.
                if (IsSelected && !ShowGlobalSpinner)
                {
                    LoadModel();

                    if (IsSelected && !TourContainerVm.IsMultipleSelected)
                    {
                        if (SelectedTourResourceVm is not null)
                        {
                            // LoadModel creates new item instances, so the selection is found
                            // again by Id; it becomes null if the tour no longer exists.
                            SelectedTourResourceVm = TourResourceVms.FirstOrDefault(t => t.Id == SelectedTourResourceVm.Id);
                        }
                        else
                        {
                            // With no single selection, the checked flags restored by LoadModel
                            // decide what becomes selected.
                            EvaluateSelection();
                        }
                    }
                }

                if (!IsSelected)
                {
                    // Deferred reload, consumed and cleared in Handle.
                    _loadOnHandle = true;
                }
            }));

        // Any authorization change recomputes the editor's permission and the section error flag.
        _compositeDisposable.Add(GetAuthZStream()
            .Subscribe(_ =>
            {
                ValidateAuthZ();
            }));

        _compositeDisposable.Add(_authService.IsActiveDirectoryEnabledStream
            .Subscribe(v =>
            {
                // Null means the Active Directory state is not known yet, so it is ignored.
                if (v.HasValue)
                {
                    _isAdUser = v.Value;
                    ValidateAuthZ();
                }
            }));

        // Yes runs the actual delete; No only hides the dialog and leaves _itemsToDelete as it is.
        _confirmationDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            Header = "Delete",
            OkCommand = DialogYesCommand,
            CancelCommand = DialogNoCommand,
        };

        _alertIconDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 220,
            Content = new AlertVm
            {
                Content = _localeService.GetLocaleString("resources_create_permission_error"),
                IsCancelVisible = false
            },
            ShowHeader = true,
            Header = "Error on Tours",
            ShowCancelButton = false,
            OkCommand = new DelegateCommand(() => HideDialog(_alertIconDialogVm)),
            CancelCommand = new DelegateCommand(() => HideDialog(_alertIconDialogVm))
        };
    }

    /// <summary>
    /// Copies the resource configuration right into the editor and marks the section as errored
    /// when that right is missing.
    /// </summary>
    private void ValidateAuthZ()
    {
        // Only users with resource configuration rights may edit.
        TourContainerVm.AllowConfiguration = _authZService.AllowConfigResourceAccess;
        SetError(!TourContainerVm.AllowConfiguration);
    }

    #endregion

    #region [Methods]

    /// <summary>
    /// Clears the deferred reload, spinner, view filters, registrations and dirty flags so that the
    /// next session starts empty.
    /// </summary>
    protected override void OnLogout()
    {
        _loadOnHandle = false;
        ShowGlobalSpinner = false;
        ViewFilterCollection.Cleanup();
        ClearRegistries();
        ResetChangeStatus();
        base.OnLogout();
    }

    /// <summary>
    /// Subscriptions are released first so that no stream callback runs against the editor while it
    /// is being disposed.
    /// </summary>
    public override void Dispose()
    {
        _compositeDisposable.Dispose();
        ViewFilterCollection.Dispose();
        TourContainerVm.Dispose();
        SelectedTourResourceVm = null;
        base.Dispose();
    }

    /// <summary>
    /// Discards edits by reloading from the resource service; LoadModel keeps the checked flags by
    /// Id, so the same checked tours are loaded back into the editor, while SelectedTourResourceVm
    /// stays null.
    /// </summary>
    public override void Reset(bool suppressSpinner)
    {
        SelectedTourResourceVm = null;
        TourContainerVm.Reset();
        LoadModel();
        LoadSelection(TourResourceVms.Where(k => k.IsSelected).ToArray());
    }

    /// <summary>
    /// Without configuration rights the alert is shown and false is returned with nothing saved;
    /// otherwise the spinner is shown unless suppressed, and change flags are cleared only when the
    /// editor reports success.
    /// </summary>
    public override async Task<bool> Save(bool suppressSpinner)
    {
        if (!TourContainerVm.AllowConfiguration)
        {
            ShowDialog(_alertIconDialogVm);
            return false;
        }

        ShowGlobalSpinner = !suppressSpinner;

        var result = await _tourContainerVm.Save();

        ShowGlobalSpinner = false;

        if (result)
        {
            ResetChangeStatus();
        }

        return result;
    }

    /// <summary>
    /// Only the Tour tab value of ConfigTypeEnum is routed to this section.
    /// </summary>
    public override bool CanHandle(object context)
    {
        return context is ConfigTypeEnum tabEnum && tabEnum == ConfigTypeEnum.Tour;
    }

    /// <summary>
    /// Logs the navigation, applies any deferred reload, then selects either the tour whose
    /// resource Id equals a Guid passed in metaInfo or the current or first tour.
    /// </summary>
    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigTours", "Navigation", "Click", "Clicked to: Tours");

        if (IsSelected)
        {
            if (_loadOnHandle)
            {
                _loadOnHandle = false;
                TourContainerVm.Reset();
                LoadModel();
            }

            if (metaInfo is Guid id)
            {
                // An unknown Guid selects nothing and returns before the error flag below is
                // refreshed.
                var tourResourceVm = TourResourceVms.FirstOrDefault(v => v.ResourceModel.Id == id);
                if (tourResourceVm is null)
                {
                    return;
                }

                ExecuteSelectItemCommand(tourResourceVm);
                return;
            }

            // With an empty list this passes null, which makes ExecuteSelectItemCommand reset the
            // editor.
            ExecuteSelectItemCommand(SelectedTourResourceVm ?? TourResourceVms.FirstOrDefault()!);
        }

        SetError(!TourContainerVm.AllowConfiguration);
    }

    /// <summary>
    /// Unload
    /// </summary>
    public override void Unload()
    {
        base.Unload();

        // The editor is unloaded after the base section.
        TourContainerVm?.Unload();

        ShowGlobalSpinner = false;
    }

    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();

        // Clears the editor's change flags as well as the section's own.
        TourContainerVm?.ResetChangeStatus();
    }

    #endregion

    #region [ViewModel properties]

    public ViewFilterCollection ViewFilterCollection
    {
        get => _viewFilterCollection;
        set => SetProperty(ref _viewFilterCollection, value);
    }

    /// <summary>
    /// FilterText
    /// </summary>
    public string? FilterText
    {
        get => _filterText;
        set
        {
            // Refreshing re-runs the filter set in LoadModel, which is an ordinal, case-sensitive
            // Contains: the text "Tour" matches "Tour1" but "tour" does not.
            SetProperty(ref _filterText, value, () =>
            {
                DataCollectionView?.Refresh();
            });
        }
    }

    /// <summary>
    /// DataCollectionView
    /// </summary>
    public ICollectionView? DataCollectionView
    {
        get => _dataCollectionView;
        set => SetProperty(ref _dataCollectionView, value);
    }

    /// <summary>
    /// TourResourceVms
    /// </summary>
    public List<ConfigTourResourceVm> TourResourceVms
    {
        get => _tourResourceVms;
        set => SetProperty(ref _tourResourceVms, value);
    }

    /// <summary>
    /// SelectedTourResourceVm
    /// </summary>
    public ConfigTourResourceVm? SelectedTourResourceVm
    {
        get => _selectedTourResourceVm;
        // Assigned through SetProperty here, but EvaluateSelection writes the backing field
        // directly without notification.
        set => SetProperty(ref _selectedTourResourceVm, value);
    }

    /// <summary>
    /// TourContainerVm
    /// </summary>
    public TourContainerVm TourContainerVm
    {
        get => _tourContainerVm;
        set => SetProperty(ref _tourContainerVm, value);
    }

    /// <summary>
    /// ShowGlobalSpinner
    /// </summary>
    public bool ShowGlobalSpinner
    {
        get => _showGlobalSpinner;
        // Besides the visible spinner, this flag makes the resource stream handler skip reloads.
        set => SetProperty(ref _showGlobalSpinner, value);
    }

    /// <summary>
    /// AddNewResourceCommand
    /// </summary>
    public DelegateCommand AddNewResourceCommand => field ??= new DelegateCommand(ExecuteAddNewTourCommand, CanExecuteAddNewTourCommand)
                                                        .ObservesProperty(() => TourContainerVm.IsDirty)
                                                        .ObservesProperty(() => SelectedTourResourceVm.Id);

    /// <summary>
    /// RemoveResourceCommand
    /// </summary>
    public DelegateCommand<ConfigTourResourceVm> RemoveResourceCommand => field ??= new DelegateCommand<ConfigTourResourceVm>(ExecuteRemoveTourCommand, CanExecuteRemoveTourCommand)
                                                                                .ObservesProperty(() => SelectedTourResourceVm);
    /// <summary>
    /// ClearFilterTextCommand
    /// </summary>
    public ICommand? ClearFilterTextCommand => field ??= new DelegateCommand(() => FilterText = string.Empty);

    /// <summary>
    /// DialogYesCommand
    /// </summary>
    public DelegateCommand DialogYesCommand => field ??= new DelegateCommand(ExecuteDialogYesCommand);

    /// <summary>
    /// DialogNoCommand
    /// </summary>
    public ICommand DialogNoCommand => field ??= new DelegateCommand(ExecuteDialogNoCommand);

    /// <summary>
    /// SelectItemCommand
    /// </summary>
    public DelegateCommand<ConfigTourResourceVm> SelectItemCommand => field ??= new DelegateCommand<ConfigTourResourceVm>(ExecuteSelectItemCommand);

    /// <summary>
    /// ExecuteSelectItemCommand
    /// </summary>
    /// <param name="vm"></param>
    private void ExecuteSelectItemCommand(ConfigTourResourceVm? vm)
    {
        // While an unsaved new tour is selected every other selection is ignored; a null selection
        // compares as not equal and passes.
        if (Guid.Empty == SelectedTourResourceVm?.ResourceModel?.Id)
        {
            return;
        }

        if (vm == null)
        {
            // With no tour to select (e.g. select-all right after login), the tour editor is reset.
            TourContainerVm.Reset();
            return;
        }

        // clear all selections
        TourResourceVms.ForEach(v => v.IsSelected = false);
        vm.IsSelected = true;
        HandleSingleSelection(vm);
    }

    /// <summary>
    /// HandleSingleSelection
    /// </summary>
    /// <param name="view"></param>
    private async void HandleSingleSelection(ConfigTourResourceVm? view)
    {
        // Runs as async void, so any exception is swallowed here instead of reaching the caller.
        try
        {
            if (view == null)
            {
                return;
            }

            // Switching to another tour with unsaved edits asks first; _tcs is completed outside
            // this method with true to save, false to discard or null to cancel.
            if (IsDirty && SelectedTourResourceVm != null && view.Id != SelectedTourResourceVm.Id)
            {
                // we are trying to switch the tab/tile view
                _tcs = new TaskCompletionSource<bool?>();

                ShowDialog(SaveDialogVm);
                var result = await _tcs.Task;
                _tcs = null;

                HideDialog(SaveDialogVm);

                if (result != null)
                {
                    if ((bool)result)
                    {
                        // Once the edits are saved, the clicked tour is shown; a failed save keeps
                        // the edited tour checked and shown.
                        if (await Save(true))
                        {
                            // The clicked tour is shown only after the save succeeds.
                            SelectedTourResourceVm = view;
                            LoadSelection(view);
                        }
                        else
                        {
                            view.IsSelected = false;
                            SelectedTourResourceVm.IsSelected = true;
                        }
                    }
                    else
                    {
                        // Discarding reloads the list; the clicked tour is still checked from
                        // ExecuteSelectItemCommand, so it is the tour loaded into the editor.
                        Reset(true);
                    }
                }
                else
                {
                    // Cancel keeps the edits: the clicked tour is unchecked again and the edited
                    // one rechecked.
                    view.IsSelected = false;
                    SelectedTourResourceVm.IsSelected = true;
                }

                return;
            }

            // Same tour or no pending edits: the tour is selected and loaded straight away.
            SelectedTourResourceVm = view;
            SelectedTourResourceVm.IsSelected = true;

            LoadSelection(SelectedTourResourceVm);
        }
        catch (Exception)
        {
            // ignore
        }
    }

    /// <summary>
    /// The editor is loaded only while the section is visible, but the error flag is refreshed in
    /// every case.
    /// </summary>
    private void LoadSelection(params ConfigTourResourceVm[] selectedTourResourceVms)
    {
        if (IsSelected)
        {
            TourContainerVm.LoadModel(selectedTourResourceVms);
        }

        SetError(!TourContainerVm.AllowConfiguration);
    }

    /// <summary>
    /// MultiSelectCommand
    /// </summary>
    public DelegateCommand<ConfigTourResourceVm> MultiSelectCommand => field ??= new DelegateCommand<ConfigTourResourceVm>(ExecuteMultiSelectCommand);

    /// <summary>
    /// ExecuteMultiSelectCommand
    /// </summary>
    /// <param name="vm"></param>
    private void ExecuteMultiSelectCommand(ConfigTourResourceVm vm)
    {
        // While a new tour is being added the checks stay frozen; flipping twice leaves vm's flag
        // at its old value.
        if (Guid.Empty == SelectedTourResourceVm?.ResourceModel?.Id)
        {
            vm.IsSelected = !vm.IsSelected;
            vm.IsSelected = !vm.IsSelected;
            return;
        }

        // Toggles one check; unchecking the last checked tour is undone so one tour is always
        // checked. Example: A checked, toggling B checks both and clears the selection, and the
        // editor loads A and B; toggling A then leaves only B checked with the selection still
        // null.
        vm.IsSelected = !vm.IsSelected;
        if (TourResourceVms.Count(v => v.IsSelected) == 0)
        {
            vm.IsSelected = true;
            SelectedTourResourceVm = vm;
        }
        else
        {
            SelectedTourResourceVm = null;
        }

        LoadSelection(TourResourceVms.Where(v => v.IsSelected).ToArray());
    }

    /// <summary>
    /// CanExecuteAddNewTourCommand
    /// </summary>
    /// <returns></returns>
    private bool CanExecuteAddNewTourCommand()
    {
        // False while an unsaved new tour exists, and also when the editor is dirty and the list
        // has items, since that check sits inside Any; an empty list therefore always allows
        // adding.
        return !TourResourceVms.Any(v => v.Id == Guid.Empty.ToString() || (TourContainerVm?.IsDirty ?? false));
    }

    /// <summary>
    /// ExecuteAddNewTourCommand
    /// </summary>
    private void ExecuteAddNewTourCommand()
    {
        // Adding needs configuration rights; otherwise the alert is shown and nothing is created.
        if (!TourContainerVm.AllowConfiguration)
        {
            ShowDialog(_alertIconDialogVm);
            return;
        }

        // The empty Guid marks the tour as unsaved; other code relies on this to block adding,
        // removing and reselecting until it is saved.
        var vm = new ConfigTourResourceVm
                 {
                     ResourceModel = new ResourceModel
                     {
                         Name = GetUniqueName("Tour"),
                         Id = Guid.Empty,
                         Enabled = true,
                         ResourceType = ResourceType.Tour,
                         Visible = true
                     },
                     IsHidden = false,
                     RemoveItemCommand = RemoveResourceCommand,
                     MultiSelectCommand = MultiSelectCommand,
                     SelectItemCommand = SelectItemCommand
                 };

        foreach (var t in TourResourceVms)
        {
            t.IsSelected = false;
        }

        // Appended at the end, outside the name order that LoadModel applies.
        TourResourceVms.Add(vm);

        vm.IsSelected = true;

        DataCollectionView?.Refresh();

        // The selected tour is still the previous one here, so the empty-Guid guard does not stop
        // this selection.
        ExecuteSelectItemCommand(vm);
        IsDirty = true;
        // Makes the new tour, the only checked one, the selection without raising a property
        // change.
        EvaluateSelection();
        SetDirty(true);
    }

    /// <summary>
    /// GetUniqueName
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private string GetUniqueName(string name)
    {
        var i = 1;
        while (TourResourceVms.Any(v => v.Name.EqualsIgnoreCase($"{name}{i}")))
        {
            i++;
        }

        return $"{name}{i}";
    }

    /// <summary>
    /// CanExecuteRemoveTourCommand
    /// </summary>
    /// <param name="vm"></param>
    /// <returns></returns>
    private bool CanExecuteRemoveTourCommand(ConfigTourResourceVm? vm)
    {
        // Disabled with no tours, or while the selected tour is the unsaved new one; with a null
        // selection the comparison is unequal, so it is enabled.
        if (TourResourceVms.Count <= 0)
        {
            return false;
        }

        return SelectedTourResourceVm?.Id != Guid.Empty.ToString();
    }

    /// <summary>
    /// ExecuteRemoveTourCommand
    /// </summary>
    /// <param name="selected"></param>
    private void ExecuteRemoveTourCommand(ConfigTourResourceVm? selected)
    {
        // The unsaved new tour cannot be removed through this command.
        if (SelectedTourResourceVm != null && SelectedTourResourceVm.ResourceModel.Id == Guid.Empty)
        {
            // trying to remove the new empty no-config view
            return;
        }

        if (!TourContainerVm.AllowConfiguration)
        {
            ShowDialog(_alertIconDialogVm);
            return;
        }

        // A null argument removes every checked tour; an argument removes just that tour.
        _itemsToDelete = selected == null
                                ? TourResourceVms.Where(v => v.IsSelected).ToList()
                                : [selected];

        var deleteCount = _itemsToDelete.Count;

        if (deleteCount <= 0)
        {
            return;
        }

        var name = selected != null ? selected.Name : _itemsToDelete.First().Name;

        // One tour gets a confirmation that ends with its name; several get a general message.
        string message = deleteCount == 1
                                ? _localeService.GetLocaleString("delete_tour_confirm") + name + "'?"
                                : _localeService.GetLocaleString("delete_tours_confirm");

        _confirmationDialogVm.Content = new AlertVm
        {
            Content = message,
            OkContent = "Yes",
            CancelContent = "No"
        };

        ShowDialog(_confirmationDialogVm);
    }

    /// <summary>
    /// ExecuteDialogNoCommand
    /// </summary>
    private void ExecuteDialogNoCommand()
    {
        // Cancel only hides the dialog; the staged items stay until the next remove replaces them.
        HideDialog(_confirmationDialogVm);
    }

    /// <summary>
    /// ExecuteDialogYesCommand
    /// </summary>
    private async void ExecuteDialogYesCommand()
    {
        try
        {
            // Rights are checked again because they can change while the dialog is open.
            if (!TourContainerVm.AllowConfiguration)
            {
                ShowDialog(_alertIconDialogVm);
                return;
            }

            HideDialog(_confirmationDialogVm);
            ShowGlobalSpinner = true;

            // Saved tours are deleted concurrently; each task yields the tour on success or null
            // on failure, so only tours the service actually deleted are removed below.
            var removeVms = await Task.WhenAll(_itemsToDelete!.Where(v => v.Id != Guid.Empty.ToString())
                                                              .ToList()
                                                              .Select(async v => await _tourConfigService.DeleteTour(v.Id)
                                                                                         ? v
                                                                                         : null));

            removeVms.Where(v => v != null).ToList().ForEach(v => TourResourceVms.Remove(v!));

            // Unsaved new tours exist only in this list and are removed without a service call.
            _itemsToDelete!.Where(v => v.Id == Guid.Empty.ToString()).ToList().ForEach(v => TourResourceVms.Remove(v));

            ShowGlobalSpinner = false;
            _itemsToDelete.Clear();

            // Dirty flags are cleared only when no unsaved new tour is left.
            if (TourResourceVms.Where(v => v.Id == Guid.Empty.ToString()).ToList().Count <= 0)
            {
                // no new source list so clear the dirty flags
                ResetChangeStatus();
            }

            // With no tours left, the editor is reset and registered again.
            if (!TourResourceVms.Any())
            {
                TourContainerVm.Reset();
                RegisterObject(TourContainerVm, true);
                return;
            }

            // Picks the new selection from the remaining checks, checking the first tour when none
            // is checked, and loads it into the editor.
            EvaluateSelection();
            LoadSelection(SelectedTourResourceVm!);
        }
        catch (Exception)
        {
            // A failure hides the spinner but leaves _itemsToDelete and the list unchanged.
            ShowGlobalSpinner = false;
        }
    }

    private void LoadModel()
    {
        // Registrations are cleared first; RegisterProp adds the editor back after the rebuild.
        ClearRegistries();

        // The checked Ids are read before the rebuild so CreateVm can restore them on the new
        // instances.
        var multiSelectedTourIds = TourResourceVms
               .Where(v => v.IsSelected)
               .Select(t1 => t1.Id)
               .ToList();

        // Only visible View resources go into the view filter collection.
        ViewFilterCollection.Load(_resourceService.ResourceStreamModels
                                                  .Where(v => v.ResourceType == ResourceType.View && v.Visible)
                                                  .Select(v => (ConfigViewResourceVm)ResourceFactory.GetResourceVm(v, _logger, true))
                                                  .ToList());

        // Tours are rebuilt from the current resource models and sorted by name.
        var tours = _resourceService.ResourceStreamModels
                                    .Where(t => t.ResourceType == ResourceType.Tour)
                                    .Select(t=> CreateVm(t, multiSelectedTourIds))
                                    .OrderBy(t => t.Name)
                                    .ToList();

        // The same list instance is refilled, so bindings and the collection view over it keep
        // pointing at it.
        TourResourceVms.Clear();
        TourResourceVms.AddRange(tours);

        // The view and registration are done on the UI dispatcher and run later; with no current
        // Application they are skipped.
        Application.Current?.Dispatcher?.InvokeAsync(() =>
        {
            // WPF returns the same default view for the same list, so this mainly re-applies the
            // filter.
            DataCollectionView = CollectionViewSource.GetDefaultView(TourResourceVms);
            DataCollectionView.Filter = o => o is ConfigTourResourceVm vm && (vm.Name?.Contains(FilterText ?? string.Empty) ?? true);

            RegisterProp();
        });
    }

    /// <summary>
    /// Wraps a resource model as a tour item, keeps its check if its Id was checked before, and
    /// wires this section's commands.
    /// </summary>
    private ConfigTourResourceVm CreateVm(ResourceModel resource, List<string> multiSelectedTourIds)
    {
        var vm = (ConfigTourResourceVm)ResourceFactory.GetResourceVm(resource, _logger, true);
        vm.IsSelected = multiSelectedTourIds.Any(id => id == vm.Id);
        vm.MultiSelectCommand = MultiSelectCommand;
        vm.SelectItemCommand = SelectItemCommand;
        vm.RemoveItemCommand = RemoveResourceCommand;
        return vm;
    }
    /// <summary>
    /// RegisterProp
    /// </summary>
    private void RegisterProp()
    {
        // Runs after each reload once the collection view exists, making the editor known to the
        // base registration again.
        RegisterObject(TourContainerVm, false);
    }

    /// <summary>
    /// EvaluateSelection
    /// </summary>
    private void EvaluateSelection()
    {
        if (TourResourceVms == null)
        {
            return;
        }

        // The backing field is set directly in every case below, so no property change is raised.
        var selected = TourResourceVms.Where(v => v.IsSelected).ToList();

        // One check becomes the selection; no check with tours present selects and checks the
        // first; several checks, or an empty list, give no single selection.
        switch (selected.Count)
        {
            case 1:
                _selectedTourResourceVm = selected.First();
                break;
            case 0 when TourResourceVms.Any():
                _selectedTourResourceVm = TourResourceVms.First();
                _selectedTourResourceVm.IsSelected = true;
                break;
            default:
                _selectedTourResourceVm = null;
                break;
        }

        SetError(!TourContainerVm.AllowConfiguration);
    }

    #endregion
}

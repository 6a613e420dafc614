/*
 * Edits either one saved view or several selected views. A single view gets a layout grid and an
 * audio grid, which GetModel turns back into a payload; several views share only a visibility
 * toggle. Build subscribes to the resource, layout and authorisation streams, and the audio grid
 * is created from the first non-empty resource batch. LoadModel always calls Unload first, then
 * fills the single or multi selection state and re-snapshots change tracking through RegisterProp.
 * Layouts are chosen in an overlay dialog that reports back through Layout_OnSelection, and Save
 * creates or updates views, writing an audit entry on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;

namespace Dravavik.Configuration.ViewModels.Resources.Views;

public class ViewContainerVm : ChangeNotifier
{
    private readonly IAuditLogger _auditLogger;
    private readonly DialogVm _dialogVm;
    private readonly ISystemLogger _logger;
    private readonly IResourceService _resourceService;
    private readonly IViewConfigService _viewConfigService;
    /// <summary>
    /// Holds the three stream subscriptions made in Build and is disposed with the view model.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    private AudioGridVm? _audioGridVm;
    private ConfigViewResourceVm? _configViewResourceVm;

    /// <summary>
    /// Set only while several views are selected; it is null for a single selection and after
    /// Unload.
    /// </summary>
    private ConfigViewResourceVm[]? _configViewResourceVms;

    /// <summary>
    /// Remembers a dropped container whose audio resources were deferred; GridVm_MrvmLoaded
    /// consumes it and clears it.
    /// </summary>
    private ConfigTreeResourceContainerVm? _mrvm;

    /// <summary>
    /// Latest non-empty layout list from the resource service; LayoutItemId looks up the current
    /// template here.
    /// </summary>
    private List<BaseResource> _layoutResource = new List<BaseResource>();
    private ResourceTreeGroupVm _resourceTreeGroupVm;
    private string? _shortcutNumber;
    private ICommand? addLayoutCommand;
    private ICommand? availableResourceExpandCommand;
    private ICommand? changeLayoutCommand;
    private DelegateCommand<string?>? clearLayoutCommand;
    private string? description;
    private GridVm? gridVm;
    private bool isAvailableResourceExpanded;
    private bool isLoaded;
    private bool isMultipleSelected;
    private bool isMultiVisible;
    private bool isVisible;
    private string? name;
    private bool allowViewOverwrite;

    public ViewContainerVm(IResourceService resourceService, ILoggerFactory loggerFactory,
        IViewConfigService viewConfigService, ResourceTreeGroupVm resourceTreeGroupVm, IAuthZService authZService)
    {
        _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
        _logger = loggerFactory.GetSystemLogger(Modules.ConfigModule);
        _resourceService = resourceService;
        _viewConfigService = viewConfigService;
        _resourceTreeGroupVm = resourceTreeGroupVm;
        _authZService = authZService;

        // The overlay reports the chosen layout through OnSelection, and its cancel command also
        // serves as the dialog's cancel command.
        var olVm = new OverlayLayoutVm();

        olVm.OnSelection += Layout_OnSelection;
        // NaN width and height let WPF size the dialog to its content.
        _dialogVm = new DialogVm { Margin = new Thickness(250, 150, 250, 100), Width = double.NaN,
            Height = double.NaN, Content = olVm, CancelCommand = olVm.CancelCommand};
        _errorsAreCollective = false;
        TrackErrors = true;
    }

    public CatalogueVm CatalogueVm { get; set; } = new() { Header = Constants.ResourceKey.ConfigSelectLayout };
    public ICommand AddLayoutCommand => addLayoutCommand ??=
        new DelegateCommand<ViewCommandParameter<GridVm, DraggableResource>>(ExecuteAddLayoutCommand);

    public AudioGridVm? AudioGridVm
    {
        get => _audioGridVm;
        set => SetProperty(ref _audioGridVm, value);
    }

    public ICommand AvailableResourceExpandCommand =>
        availableResourceExpandCommand ??=
            new DelegateCommand(() => IsAvailableResourceExpanded = !IsAvailableResourceExpanded);

    public ICommand CancelCommand { get; set; }

    /// <summary>
    /// Prism re-evaluates this command whenever IsLoaded changes, so layouts can only be changed
    /// while a model is loaded.
    /// </summary>
    public ICommand ChangeLayoutCommand => changeLayoutCommand ??=
        new DelegateCommand<string?>(ExecuteChangeLayoutCommand)
            .ObservesCanExecute(() => IsLoaded);

    /// <summary>
    /// Can-execute is re-queried whenever the grid, audio grid, load state or error state changes.
    /// </summary>
    public DelegateCommand<string?> ClearLayoutCommand => clearLayoutCommand ??=
        new DelegateCommand<string?>(ExecuteClearLayoutCommand, CanExecuteClearLayoutCommand)
            .ObservesProperty(() => GridVm)
            .ObservesProperty(() => AudioGridVm)
            .ObservesProperty(() => IsLoaded)
            .ObservesProperty(() => HasError);

    public string? Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }

    public GridVm? GridVm
    {
        get => gridVm;
        set => SetProperty(ref gridVm, value);
    }

    public bool IsAvailableResourceExpanded
    {
        get => isAvailableResourceExpanded;
        set => SetProperty(ref isAvailableResourceExpanded, value);
    }

    public bool IsLoaded
    {
        get => isLoaded;
        set => SetProperty(ref isLoaded, value);
    }

    public bool IsMultipleSelected
    {
        get => isMultipleSelected;
        set => SetProperty(ref isMultipleSelected, value);
    }

    public bool IsMultiVisible
    {
        get => isMultiVisible;
        set => SetProperty(ref isMultiVisible, value);
    }

    /// <summary>
    /// Has no change notification; it is read only when grids are created (BlockResourceMove), so
    /// changing it later does not affect existing grids.
    /// </summary>
    public bool IsReadOnly { get; set; } = false;

    public bool IsVisible
    {
        get => isVisible;
        set => SetProperty(ref isVisible, value);
    }

    public bool AllowViewOverwrite
    {
        get => allowViewOverwrite;
        set => SetProperty(ref allowViewOverwrite, value);
    }

    public string? Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }

    public ResourceTreeGroupVm ResourceTreeGroupVm
    {
        get => _resourceTreeGroupVm;
        set => SetProperty(ref _resourceTreeGroupVm, value);
    }

    public ICommand SaveCommand { get; set; }

    public string? ShortcutNumber
    {
        // Shows "-" when no shortcut is set, while GetModel sends the raw field, so an unset
        // shortcut stays null in the payload.
        get => _shortcutNumber ?? "-";
        set => SetProperty(ref _shortcutNumber, value);
    }

    public void Build()
    {
        // The ??= means only the first non-empty resource batch creates the audio grid; later
        // batches change nothing.
        _subscriptions.Add(_resourceService.ResourceStream.Where(v => v.Any())
            .Subscribe(_ => AudioGridVm ??= GetAudioGridVm()));
        // Empty layout lists are filtered out, so the previously received list stays in use.
        _subscriptions.Add(_resourceService.LayoutResources.Where(v => v.Any())
            .Subscribe(v => _layoutResource = v));
        // Mirrors the authorisation service's flag each time it publishes an update.
        _subscriptions.Add(_authZService.UpdateStream.Subscribe(_ =>
        {
            AllowViewOverwrite = _authZService.AllowViewOverwrite;
        }));
    }

    public override void Dispose()
    {
        base.Dispose();
        _resourceTreeGroupVm.Dispose();
        _subscriptions.Dispose();
    }

    public event System.Action? OnCorruptStateDetected;

    public ViewItemPayload GetModel()
    {
        // A missing grid contributes an empty array instead of null.
        var gridItems = GridVm?.GetModel() ?? Enumerable.Empty<ViewItem>().ToArray();
        var audioItems = AudioGridVm?.GetModel() ?? Enumerable.Empty<ViewItem>().ToArray();
        // Grid order is 1-based: an item with Order 3 maps to index 2, the third layout item
        // sorted by order. Order is then cleared, so the payload carries only the layout item id.
        foreach (var item in gridItems)
        {
            item.LayoutItemId = LayoutItemId((item.Order ?? 0) - 1);
            item.Order = null;
        }

        var combinedItems = new List<ViewItem>();
        combinedItems.AddRange(gridItems);
        combinedItems.AddRange(audioItems);
        var items = combinedItems.ToArray();

        // A blank id becomes Guid.Empty, which Save treats as a new view to create rather than
        // update.
        return new ViewItemPayload
        {
            Id = string.IsNullOrWhiteSpace(_configViewResourceVm.Id)
                ? Guid.Empty
                : Guid.Parse(_configViewResourceVm.Id),
            Name = Name,
            LayoutId = string.IsNullOrWhiteSpace(GridVm?.TemplateKey)
                ? Guid.Empty
                : Guid.Parse(GridVm.TemplateKey),
            Visible = IsVisible,
            Description = Description,
            ShortcutNumber = _shortcutNumber,
            ViewItems = items
        };
    }

    public void LoadModel(params ConfigViewResourceVm[]? configViewResourceVms)
    {
        Unload();
        // A null or empty selection leaves the container unloaded, because Unload has already set
        // IsLoaded to false.
        if (configViewResourceVms == null || !configViewResourceVms.Any())
        {
            IsMultipleSelected = false;
            return;
        }

        IsMultipleSelected = configViewResourceVms.Length > 1;

        if (IsMultipleSelected)
        {
            _configViewResourceVm = null;
            _configViewResourceVms = configViewResourceVms;
            HandleMultiSelection();
        }
        else
        {
            _configViewResourceVms = null;
            _configViewResourceVm = configViewResourceVms[0];
            HandleSingleSelection(_configViewResourceVm);
        }
        // Set last so that ChangeLayout and ClearLayout become available only after the selection
        // state is complete.
        IsLoaded = true;
    }

    public void Reset()
    {
        ResetChangeStatus();
        SetDirty(false);
    }

    /// <summary>
    ///     Saves the selected view or views and returns whether the save has been completed
    /// </summary>
    public async Task<bool> Save()
    {
        var success = false;
        try
        {
            // Each selected view is resent with its stored content; only Visible is replaced by
            // the shared IsMultiVisible value. The updates run concurrently.
            if (IsMultipleSelected)
            {
                var saveTasks = _configViewResourceVms!.ToList().Select(async view =>
                {
                    var payload = new ViewItemPayload
                    {
                        Name = view.Name,
                        Visible = IsMultiVisible,
                        Description = view.ResourceModel.Description ?? "",
                        ShortcutNumber = view.ResourceModel.ShortcutNumber,
                        Id = view.ResourceModel.Id,
                        ViewItems = view.ResourceModel.ViewItems,
                        LayoutId = view.ResourceModel.LayoutId
                    };
                    // Set before each update so the resource tree skips reloading for this save.
                    ResourceTreeGroupVm.SkipTreeReload = true;
                    return await _viewConfigService.UpdateView(payload);
                });
                // Resumes on the captured context because the following steps change bound
                // properties.
                var results = await Task.WhenAll(saveTasks).ConfigureAwait(true);
                // Counts as success if at least one update succeeded, e.g. two of three; tracking
                // is then re-snapshotted with the new visibility.
                success = results.Any(v => v);
                if (success)
                {
                    ResetChangeStatus();
                    RegisterProp();
                    await AuditOnSave(false);
                }
            } else {
                // The payload is built before clearing, since ClearLayoutCommand empties the grids
                // GetModel reads from.
                var payload = GetModel();
                ClearLayoutCommand.Execute(string.Empty);
                ResourceTreeGroupVm.SkipTreeReload = true;
                // A Guid.Empty id means the view is not stored yet. The id returned by CreateView
                // is written back so the next save updates instead of creating again.
                if (payload.Id == Guid.Empty)
                {
                    var result = await _viewConfigService.CreateView(payload);
                    if (result != null)
                    {
                        success = true;
                        _configViewResourceVm.ResourceModel.Id = result.Id;
                        await AuditOnSave(true);
                    }
                }
                else
                {
                    success = await _viewConfigService.UpdateView(payload);
                    if (success) await AuditOnSave(false);
                }
            }
        }
        catch (Exception e)
        {
            // Any exception is logged and reported to the caller as false.
            _logger.Error("Error occurred in Save method...", e);
        }

        return success;
    }

    private async Task AuditOnSave(bool isAdded)
    {
        // A create logs the view name; updates, single or multiple, log a generic message.
        if (isAdded)
            await _auditLogger.Log("ConfigViews", "Modification", "Add",
            $"New View : '{Name}' added");
        else
            await _auditLogger.Log("ConfigViews", "Modification", "Update",
                $"View(s) modified");
    }

    public void Unload()
    {
        if (_configViewResourceVm?.ResourceModel != null)
        {
            // Detaches the handler so a previously loaded model no longer changes ShortcutNumber.
            _configViewResourceVm.ResourceModel.OnObjectUpdate -= ResourceModel_OnObjectUpdate;
        }
        // The layout grid is disposed, but the audio grid is only emptied because it is created
        // once per Build.
        GridVm?.Dispose();
        AudioGridVm?.ClearResources();
        _configViewResourceVm = null;
        _configViewResourceVms = null;
        IsLoaded = false;
    }

    protected virtual void Layout_OnSelection(object? sender, GridVm? e)
    {
        if (e != null)
        {
            // The old grid leaves change tracking and its properties are delinked. The new grid
            // receives the old containers so their resources can carry over to the new layout.
            RegisterObject(GridVm, true);
            GridVm?.DelinkRegisteredProps();
            var prevContainers = GridVm?.ResourceContainerVmCollection;
            GridVm = new GridVm(_resourceService, _logger)
            {
                TemplateKey = e.TemplateKey,
                PreviousResourceContainerVmCollection = prevContainers,
                BlockResourceMove = IsReadOnly,
                Tag = Tag
            };
            RegisterObject(GridVm, false);
            // An error is flagged when nothing can carry over: no previous containers, none at
            // all, or all of them empty.
            SetError(prevContainers == null || prevContainers.Count == 0 || prevContainers.All(v => v.ResourceVm == null));
        }

        // The dialog is hidden whether or not a layout was chosen.
        HideDialog(_dialogVm);
    }

    protected override bool ValidateLocaleDirtySource()
    {
        // Only an unsaved view, with an empty id, counts as a locale dirty source.
        return _configViewResourceVm?.ResourceModel?.Id == Guid.Empty;
    }

    private AudioGridVm GetAudioGridVm()
    {
        if (_audioGridVm == null)
        {
            _audioGridVm = new AudioGridVm(_resourceService, _logger)
            {
                BlockResourceMove = IsReadOnly,
                Tag = Tag
            };
            // The new audio grid joins change tracking and validates at once so that its error
            // state is current.
            RegisterObject(_audioGridVm, false);
            AudioGridVm.ValidateError();
        }

        return _audioGridVm;
    }

    private void GridVm_MrvmLoaded(int layoutCount)
    {
        // Runs once: it unsubscribes itself, then places up to four audio resources from the
        // remembered container; with six audio resources, the first four are placed.
        GridVm.MrvmLoaded -= GridVm_MrvmLoaded;
        if (_mrvm != null)
        {
            var resources = new List<ResourceVm>();
            for (var i = 0; resources.Count < 4 && i < _mrvm.Resources.Count; i++)
            {
                if (_mrvm.Resources[i] is AudioResourceVm resource)
                    resources.Add(resource);
            }

            if (resources.Any())
            {
                var grid = new ConfigTreeResourceContainerVm(resources);
                AudioGridVm.ProcessResourceVm(grid);
            }

            _mrvm = null;
        }
    }

    private bool CanExecuteClearLayoutCommand(string? layout)
    {
        // Returns false when nothing is loaded. Since || binds tighter than ?:, it otherwise
        // returns true when any container in either grid holds a resource.
        return !IsLoaded ? false : GridVm?.ResourceContainerVmCollection?.Any(k => k.ResourceVm != null) == true
               || AudioGridVm?.ResourceContainerVmCollection?.Any(k => k.ResourceVm != null) == true;
    }

    private void ExecuteAddLayoutCommand(ViewCommandParameter<GridVm, DraggableResource> viewCommandParameter)
    {
        // Whole containers dragged from the tree are split into audio and non-audio resources in
        // HandleResourceContainerVm.
        if (viewCommandParameter.Item2?.MonitoringResource is ConfigTreeResourceContainerVm mrvm)
        {
            HandleResourceContainerVm(mrvm, viewCommandParameter.Item2?.MetaInfo);
            return;
        }

        // A resource flagged SkipRendering is ignored when a grid already exists.
        if (viewCommandParameter.Item2?.MonitoringResource is { SkipRendering: true } &&
            GridVm != null)
            return;

        RegisterObject(GridVm, true);
        // Each drop rebuilds the grid, taking the template from the drop target or else from the
        // current grid.
        GridVm = new GridVm(_resourceService, _logger)
        {
            TemplateKey = viewCommandParameter.Item1?.TemplateKey ?? GridVm?.TemplateKey,
            Tag = Tag
        };
        if (viewCommandParameter.Item2?.MonitoringResource is ConfigAudioResourceVm)
        {
            AudioGridVm.AddResource(viewCommandParameter.Item2);
        }
        else
        {
            GridVm.ProcessResource(viewCommandParameter.Item2?.MonitoringResource);
        }

        RegisterObject(GridVm, false);
        GridVm.ValidateError();
        AudioGridVm.ValidateError();
        HideDialog(_dialogVm);
    }

    private void ExecuteChangeLayoutCommand(string? layout)
    {
        ShowDialog(_dialogVm);
    }

    private void ExecuteClearLayoutCommand(string? layout)
    {
        GridVm?.ClearResources();
        AudioGridVm?.ClearResources();
        ClearLayoutCommand.RaiseCanExecuteChanged();
    }

    private void HandleMultiSelection()
    {
        // True only when every selected view is visible.
        IsMultiVisible = !_configViewResourceVms.Any(v => !v.IsVisible);
        RegisterProp();
    }

    private void HandleResourceContainerVm(ConfigTreeResourceContainerVm mrvm, object? meta)
    {
        // Containers dropped before a layout grid exists are ignored.
        if (GridVm != null && mrvm.Resources != null)
        {
            if (!mrvm.Resources.Any()) return;
            var configResources = new List<ResourceVm>();
            var audioResources = new List<ResourceVm>();
            foreach (var resource in mrvm.Resources)
            {
                if (resource is AudioResourceVm audioResource)
                {
                    audioResources.Add(audioResource);
                    continue;
                }

                configResources.Add(resource);
            }

            if (audioResources.Any())
            {
                // Audio resources are placed at once only when the layout grid already has
                // containers. Otherwise they stay in the list for GridVm_MrvmLoaded to place when
                // the grid reports it has loaded.
                if (GridVm.ResourceContainerVmCollection.Count != 0)
                {
                    var grid = new ConfigTreeResourceContainerVm(audioResources);
                    AudioGridVm.ProcessResourceVm(grid);
                    audioResources.Clear();
                }

                _mrvm = mrvm;
            }

            if (configResources.Any())
            {
                var grid = new ConfigTreeResourceContainerVm(configResources);
                GridVm.ProcessResource(grid, meta);
                // A non-empty list here means the audio placement was deferred, so the handler is
                // attached to place it after the grid loads.
                if (audioResources.Any())
                {
                    GridVm.MrvmLoaded += GridVm_MrvmLoaded;
                }
            }
        }
    }

    private void HandleSingleSelection(ConfigViewResourceVm? configViewResourceVm)
    {
        RegisterObject(GridVm, true);
        GridVm?.Dispose();
        if (AudioGridVm == null) _logger.Error("Early call to load AudioGrid content...");
        AudioGridVm?.ClearResources();
        // A stored view without a layout raises OnCorruptStateDetected and then falls into the
        // else branch, which leaves GridVm null.
        if (configViewResourceVm.ResourceModel.Id != Guid.Empty && configViewResourceVm.ResourceModel.LayoutId == Guid.Empty)
        {
            OnCorruptStateDetected?.Invoke();
        }

        if (configViewResourceVm.ResourceModel.Id != Guid.Empty && configViewResourceVm.ResourceModel.LayoutId != Guid.Empty)
        {
            // A stored view with a layout gets a grid keyed by that layout id, and both grids are
            // filled from the stored model.
            GridVm = new GridVm(_resourceService, _logger)
            {
                TemplateKey = configViewResourceVm.ResourceModel.LayoutId.ToString(),
                BlockResourceMove = IsReadOnly,
                Tag = Tag
            };
            RegisterObject(GridVm, false);
            GridVm.ProcessResource(configViewResourceVm);
            AudioGridVm?.ProcessResource(configViewResourceVm);
        }
        else
        {
            GridVm = null;
            // An unsaved view expands the available-resource panel; otherwise the current
            // expansion is kept.
            IsAvailableResourceExpanded = _configViewResourceVm.Id == Guid.Empty.ToString() || IsAvailableResourceExpanded;
        }

        Name = configViewResourceVm.Name;
        Description = configViewResourceVm.ResourceModel.Description;
        IsVisible = configViewResourceVm.IsVisible;
        ShortcutNumber = configViewResourceVm.ResourceModel.ShortcutNumber?.ToString();
        // Keeps ShortcutNumber in step with later updates to the model until Unload detaches the
        // handler.
        configViewResourceVm.ResourceModel.OnObjectUpdate += ResourceModel_OnObjectUpdate;
        // Snapshots are taken only after all fields are filled, so a freshly loaded view starts
        // clean.
        RegisterProp();
    }

    private string LayoutItemId(int index)
    {
        // Matches the layout by comparing its id string with TemplateKey. Returns an empty string
        // when the layout is unknown or the index is past its items.
        var layoutResource = _layoutResource.FirstOrDefault(v => v.Id.ToString() == GridVm.TemplateKey);
        var items = layoutResource?.LayoutItems.OrderBy(o => o.Order).ToArray();
        if (items == null || items.Length <= index)
            return string.Empty;
        return items[index].Id;
    }
    
    private void RegisterProp()
    {
        // Each registered lambda compares the live value with one captured here, so calling this
        // again resets the baseline.
        ClearRegistries();
        if (IsMultipleSelected)
        {
            SetDirty(false);
            var multiVisStatus = IsMultiVisible;
            RegisterProp("IsMultiVisible", () => multiVisStatus != IsMultiVisible);
            return;
        }

        // A new view stays dirty no matter what; only the audio grid is tracked.
        if (_configViewResourceVm.ResourceModel.Id == Guid.Empty)
        {
            SetDirty(true);
            RegisterObject(AudioGridVm, false);
            return;
        }

        {
            SetDirty(false);
            // The layout counts as changed when the grid's template no longer matches the stored
            // layout id.
            var gridVmSnap = _configViewResourceVm.ResourceModel.LayoutId.ToString();
            RegisterProp("GridVm", () => !string.Equals(gridVmSnap, GridVm?.TemplateKey));
            RegisterObject(GridVm, false);
            RegisterObject(AudioGridVm, false);
            var nameSnap = Name;
            RegisterProp("Name", () => !string.Equals(nameSnap, Name));
            var descSnap = Description;
            RegisterProp("Description", () => !string.Equals(descSnap, Description));
            var isVisSnap = IsVisible;
            RegisterProp("IsVisible", () => isVisSnap != IsVisible);
            // The snapshot comes from the getter, so an unset shortcut is captured and compared as
            // "-".
            var shortSnap = ShortcutNumber;
            RegisterProp("ShortcutNumber", () => shortSnap != ShortcutNumber);
        }
    }

    private void ResourceModel_OnObjectUpdate(object? sender, ResourceModel? e)
    {
        // A null model or null shortcut clears the field, which the getter then shows as "-".
        ShortcutNumber = e?.ShortcutNumber?.ToString();
    }
}

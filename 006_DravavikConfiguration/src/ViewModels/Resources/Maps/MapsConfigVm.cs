/*
 * Runs the Maps section of a configuration screen. It keeps a filterable list of map items, sorted
 * by name, built from map resources that arrive on the resource service's stream. It passes the
 * current selection to a shared details view model and sends create, update, visibility, file
 * upload and delete requests to the map service. Stream updates are rebuilt on the UI dispatcher
 * when the section is selected, or marked for rebuild on the next Handle call. When the user
 * leaves a selection with unsaved edits, the save dialog opens and the code waits on _tcs for the
 * answer. _ignoreSelectionChange suppresses the item handler during bulk selection resets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources.Views;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// The details view model is given this class's save, cancel, map-save and dirty commands, so edits
/// made in the details pane are saved by the methods below.
/// </summary>
internal class MapsConfigVm : NavigationBaseVm<MapItemVm> 
{
    /// <summary>
    /// Holds only the map-type resources from the latest stream emission. Each emission replaces
    /// the whole list, and ConstructItems and Load read it.
    /// </summary>
    List<ResourceModel> _resourceModels = [];
    private readonly CompositeDisposable _disposables = new CompositeDisposable();
    private IMapService _mapService;
    private DialogVm _dialogVm;
    private MapDialogVm _mapDialogVm;
    private AlertVm _postAlertVm;
    private DialogVm _alertDialogVm;
    /// <summary>
    /// Set when the stream emits while the section is not selected. Handle clears it and forces one
    /// rebuild on the next visit.
    /// </summary>
    bool _handleOnLoad;
    /// <summary>
    /// Holds the id returned by a dialog create. The next stream rebuild selects that map and then
    /// clears this field.
    /// </summary>
    private Guid? _toLoadAfterCreate;
    /// <summary>
    /// Copied from the authorization service whenever its stream emits. It stays false until then,
    /// so add, remove and map save show the permission alert.
    /// </summary>
    private bool _allowedMapResourceAccess;

    public MapDetailsVm DetailsVm { get; }

    public MapsConfigVm(IResourceService resourceService, ResourceTreeGroupVm resourceTreeGroupVm, IMapService mapService, IAppConfigService configService)
    {
        _mapService = mapService;
        DisplayName = "Maps"; 
        IconKey = IconKeys.Map;
        SectionCategory = SectionCategory.Resources;
        Order = 11;
        // The command getters create their commands lazily, so reading them here creates the
        // instances that the details view model will share.
        DetailsVm = new MapDetailsVm(resourceService, resourceTreeGroupVm, mapService, configService)
        {
            CancelCommand = CancelCommand,
            SaveCommand = SaveCommand,
            MapSaveCommand = MapSaveCommand,
            SetMapToDirtyCommand = SetMapToDirtyCommand
        };
        TrackErrors = true;
        Init();
        ValidateLicense();
        // Throttle drops emissions that are followed by another within 300 ms, so a burst of
        // resource updates causes one rebuild. Rx runs the throttled callback off the UI thread,
        // which is why the rebuild is sent through the dispatcher.
        _disposables.Add(resourceService.ResourceStream.Throttle(TimeSpan.FromMilliseconds(300)).Subscribe(s =>
        {
            _resourceModels = s.Where(k => k.ResourceType == ResourceType.Map).ToList();

            if (IsSelected)
            {
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    ConstructItems(true);
                    // After a create, the new map is selected. If its id is not in the rebuilt
                    // list, HandleSelection falls back to the first item.
                    if (_toLoadAfterCreate != null)
                    {
                        var toLoad = _toLoadAfterCreate!.Value;
                        _toLoadAfterCreate = null;
                        HandleSelection(toLoad);
                    }
                    else
                    {
                        HandleSelection();
                    }
                });
            }
            else
            {
                _handleOnLoad = true;
            }
        }));

        // This confirmation dialog is shown by ExecuteRemoveItemCommand, and its Yes answer runs
        // ExecuteDialogYesCommand.
        _confirmationDialogVm.Content = new AlertVm()
        {
            Content = _localeService.GetLocaleString("on_delete_rule"),
            OkContent = "Yes",
            CancelContent = "No",
        };

        _mapDialogVm = new MapDialogVm()
        {
            DialogCancelCommand = DialogCancelCommand,
            DialogSaveCommand = DialogSaveCommand,
            MapTypeChangeCommand = MapTypeChangeCommand
        };

        // Action buttons are hidden, so the add dialog is closed and confirmed only through the
        // save, cancel and type-change commands carried by _mapDialogVm.
        _dialogVm = new DialogVm()
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 400,
            Height = 480,
            Content = _mapDialogVm,
            ShowHeader = true,
            Header = "Select Map",
            CancelCommand = DialogCancelCommand,
            ShowActionButtons = false,
        };

        _postAlertVm = new AlertVm() 
        {
            Content = _localeService.GetLocaleString("maps_home_position_set"),
            IsCancelVisible = false
        };

        // One alert dialog is reused for three messages. Each Show method below swaps the text in
        // _postAlertVm before showing it, and both OK and Cancel just hide it.
        _alertDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 50, 0, 0),
            Width = 400,
            Height = 200,
            Content = _postAlertVm,
            ShowHeader = true,
            ShowActionButtons = false,
            Header = "Maps",
            CancelCommand = new DelegateCommand(() => HideDialog(_alertDialogVm)),
            OkCommand = new DelegateCommand(() => HideDialog(_alertDialogVm)),
        };

        //setup the collection view for filtering
        ItemCollectionView = CollectionViewSource.GetDefaultView(ItemsCollection);
        // Keeps items whose name contains the filter text, ignoring case. A null filter is treated
        // as empty, which matches every name. For example, the filter "geo" keeps "Geo Map1" and
        // hides "Map2".
        ItemCollectionView.Filter = v => v is MapItemVm item && item.Name.Contains(FilterText ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        IsDirtyChanged += MapsConfigVm_IsDirtyChanged;

    }

    private void ShowHomePosSuccessDialog()
    {
        _postAlertVm.Content = _localeService.GetLocaleString("maps_home_position_set");
        ShowDialog(_alertDialogVm);
    }

    private void ShowHomePosErrorDialog()
    {
        _postAlertVm.Content = _localeService.GetLocaleString("maps_home_position_err");
        ShowDialog(_alertDialogVm);
    }

    private void ShowPermissionErrorDialog()
    {
        _postAlertVm.Content = _localeService.GetLocaleString("resources_create_permission_error");
        ShowDialog(_alertDialogVm);
    }

    private void MapsConfigVm_IsDirtyChanged(bool obj)
    {

    }

    /// <summary>
    /// Both subscriptions are held in _disposables so Dispose ends them. The first refreshes the
    /// resource-access flag, and the second sets IsLicensed from the maps licence flag.
    /// </summary>
    void ValidateLicense()
    {
        _disposables.Add(GetAuthZStream().Subscribe(s =>
        {
            _allowedMapResourceAccess = _authZService.AllowConfigResourceAccess;
        }));

        _disposables.Add(_authZService.AuthUpdateStream.Subscribe(l =>
        {
            IsLicensed = _authZService.LicAllowMaps;
        }));
    }

    /// <summary>
    /// Accepts navigation only when the context is the Map configuration type.
    /// </summary>
    public override bool CanHandle(object context)
    {
        return (context is ConfigTypeEnum config && config == ConfigTypeEnum.Map);
    }

    /// <summary>
    /// metaInfo may carry a map id to select. Any other value becomes null through the as cast,
    /// which keeps or restores the current selection instead. The audit entry is written even when
    /// the section is not selected.
    /// </summary>
    public override async Task Handle(object metaInfo)
    {
        if (IsSelected)
        {
            if (_handleOnLoad)
            {
                _handleOnLoad = false;
                ConstructItems(true);
            }
            HandleSelection(metaInfo as Guid?);
        }

        await _auditLogger.Log("ConfigMaps", "Navigation", "Click", "Clicked to: Maps");
    }

    public override void Unload()
    {
        base.Unload();
        ResetChangeStatus();
        DetailsVm.Unload();
    }

    /// <summary>
    /// Unload runs first so the details are reset before the list and selection are cleared. The
    /// next session then starts with an empty list.
    /// </summary>
    protected override void OnLogout()
    {
        Unload();
        ItemsCollection.Clear();
        SelectedMapItem = null;
        base.OnLogout();
    }

    /// <summary>
    /// Builds the items the same way ConstructItems does. It replaces the list only when it built
    /// at least one item, and restores the selection by matching the previously selected item's Id,
    /// falling back to the first item. An empty or null resource list just clears the items.
    /// </summary>
    void Load()
    {
        if (_resourceModels?.Any() ?? false)
        {
            var items = _resourceModels.Select(v =>
            {
                var item = new MapItemVm()
                {
                    SelectItemCommand = SelectItemCommand
                };

                item.Load(v);
                item.PropertyChanged += ItemVm_PropertyChanged;
                item.RemoveItemCommand = RemoveItemCommand;
                return item;
            }).OrderBy(v => v.Name).ToList();

            if (items.Any())
            {
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items);

                if (SelectedMapItem is null)
                {
                    ItemsCollection.First().IsSelected = true;
                }
                else
                {
                    var selectedItem = ItemsCollection.FirstOrDefault(v => v.Id == SelectedMapItem.Id);
                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                    }
                    else
                    {
                        ItemsCollection.First().IsSelected = true;
                    }
                }
            }
        }
        else
        {
            ItemsCollection.Clear();
        }
    }

    /// <summary>
    /// Without force, an existing list is left untouched. The new items are built and sorted before
    /// the old ones are disposed, so the list is never rebuilt from half-disposed objects. Dirty
    /// tracking is suspended until the new items are in place.
    /// </summary>
    void ConstructItems(bool force = false)
    {
        //if the maps are already loaded and we are not forcing a reload just return
        if (!force && ItemsCollection.Any())
        {
            return;
        }

        //ignore dirty events
        RegisterCollection(ItemsCollection, true);


        var items = _resourceModels.Select(v =>
        {
            var item = new MapItemVm()
            {
                SelectItemCommand = SelectItemCommand
            };

            item.Load(v);
            item.PropertyChanged += ItemVm_PropertyChanged;
            item.RemoveItemCommand = RemoveItemCommand;
            return item;
        }).OrderBy(v => v.Name).ToList();

        // Old items are disposed before the list is cleared so their resources are released.
        ItemsCollection.ForEach(v => v.Dispose());
        ItemsCollection.Clear();


        if (items.Any())
        {
            ItemsCollection.AddRange(items);
        }

        RegisterCollection(ItemsCollection, false);
    }

    /// <summary>
    /// With an id, the matching map is selected (or the first item if none matches). With no id,
    /// the previous SelectedMapItem is restored by Id or replaced by the first item. Selecting an
    /// item raises ItemVm_PropertyChanged, which runs EvaluateSelection and so loads the details.
    /// </summary>
    void HandleSelection(Guid? guid = null)
    {
        if (guid is not null)
        {
            //if we can find the selected guid then select it, otherwise select the first item
            var item = ItemsCollection.FirstOrDefault(v => v.ResourceModel.Id == guid) ??
                       ItemsCollection.FirstOrDefault();

            if (item is null)
            {
                return; //there are no items to select
            }

            // Clearing selections under this flag keeps the handler from treating each deselection
            // as the user leaving an item. Only the final selection below raises it.
            _ignoreSelectionChange = true;

            //clear existing selections
            foreach (var rule in ItemsCollection)
            {
                rule.IsSelected = false;
            }

            _ignoreSelectionChange = false;
            item.IsSelected = true;
            return;
        }

        //otherwise determine if anything was loaded
        if (!ItemsCollection.Any())
        {
            return;
        }

        if(SelectedMapItem == null)
        {
            ItemsCollection.First().IsSelected = true;
            return;
        }

        var oldSelectedItem = ItemsCollection.FirstOrDefault(v => v.Id == SelectedMapItem.Id);
        if (oldSelectedItem is not null)
        {
            oldSelectedItem.IsSelected = true;
        }
        else
        {
            // SelectedMapItem is set explicitly here because the old selection's instance no
            // longer exists in the list.
            ItemsCollection.First().IsSelected = true;
            SelectedMapItem = ItemsCollection.First();
        }
    }

    MapItemVm _selectedMapItem;
    public MapItemVm SelectedMapItem
    {
        get { return _selectedMapItem; }

        // The details are reloaded when the selected id changes, or when the details hold no
        // unsaved edits. Reassigning the same map while it is dirty therefore keeps the user's
        // edits. Assigning null loads nothing.
        set
        {
            var id = _selectedMapItem?.Id;
            SetProperty(ref _selectedMapItem, value);
            if (_selectedMapItem is not null)
            {
                if (id != value?.Id || !DetailsVm.IsDirty)
                {
                    LoadSelectedMap();
                }
            }
        }
    }

    protected override void OnSelectionChange(MapItemVm t)
    {
        base.OnSelectionChange(t);
    }

    /// <summary>
    /// The new item is only passed to the dialog and is not added to ItemsCollection. The list
    /// gains the map when a later stream emission rebuilds it. The default is an image map named
    /// from the "Map" prefix.
    /// </summary>
    protected override void ExecuteAddItemCommand()
    {
        if (!_allowedMapResourceAccess) 
        {
            ShowPermissionErrorDialog();
            return;
        }

        var itemVm = new MapItemVm()
        {
            SelectItemCommand = SelectItemCommand
        };
        itemVm.PropertyChanged += ItemVm_PropertyChanged;
        itemVm.RemoveItemCommand = RemoveItemCommand;
        RegisterObject(itemVm, false);

        itemVm.Load(new ResourceModel
        {
            MapType = MapTypeEnum.Image,
            Name = GetUniqueName("Map")
        });
        _mapDialogVm.LoadData(itemVm);
        ShowDialog(_dialogVm);
    }

    MapItemVm _selectedMapToDelete;
    /// <summary>
    /// The target is stored for the Yes handler. If the argument is not a MapItemVm, the stored
    /// value is null and the Yes handler removes every selected item instead.
    /// </summary>
    protected override void ExecuteRemoveItemCommand(INavigationalItem selected)
    {
        if (!_allowedMapResourceAccess)
        {
            ShowPermissionErrorDialog();
            return;
        }

        _selectedMapToDelete = selected as MapItemVm;
        ShowDialog(_confirmationDialogVm);
    }

    /// <summary>
    /// Removal is allowed only when something is selected and no item in the whole list is unsaved
    /// (empty id) or dirty.
    /// </summary>
    protected override bool CanExecuteRemoveItemCommand(INavigationalItem selected)
    {
        //determine if we have a selection
        if (ItemsCollection.Count(v => v.IsSelected) > 0)
        {
            return !ItemsCollection.Any(v => v.Id.Equals(Guid.Empty) || v.IsDirty);
        }
        return false;
    }

    /// <summary>
    /// The deletions run concurrently. An unsaved local item (empty id) is removed without a
    /// service call. A stored map leaves the list only when DeleteMap returns true. Any exception
    /// ends the handler without a message.
    /// </summary>
    protected override async void ExecuteDialogYesCommand()
    {
        try
        {
            HideDialog(_confirmationDialogVm);

            //collect the maps to remove
            var mapsToRemove = _selectedMapToDelete == null ? 
                ItemsCollection.Where(v => v.IsSelected).ToList() :
                new List<MapItemVm>(1){_selectedMapToDelete};

            await Task.WhenAll(mapsToRemove.Select(async v =>
            {
                //see if we are removing a local item
                if (v.Id.Equals(Guid.Empty))
                {
                    v.Dispose();
                    ItemsCollection.Remove(v);
                    return true;
                }

                if (await _mapService.DeleteMap(v.Id))
                {
                    v.Dispose();
                    ItemsCollection.Remove(v);
                    HandleSelection();
                    return true;
                }

                return false;
            }));

            EvaluateSelection();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Maps the number of selected items onto SelectedMapItem. With one, that item is used. With
    /// none in a non-empty list, the first item is selected. With several, all of them are loaded
    /// into the details and SelectedMapItem is left unchanged. An empty list sets it to null.
    /// </summary>
    private void EvaluateSelection()
    {
        var selectedItems = ItemsCollection.Where(v => v.IsSelected).ToList();

        var selectedCount = selectedItems.Count;
        _ignoreSelectionChange = true;
        _ignoreSelectionChange = false;
        if (selectedCount == 1)
        {
            SelectedMapItem = selectedItems.First();
            return;
        }

        if (selectedCount == 0 && ItemsCollection.Any())
        {
            SelectedMapItem = ItemsCollection.First();
            SelectedMapItem.IsSelected = true;
            return;
        }

        if (selectedCount > 1)
        {
            LoadSelectedMap();
            return;
        }

        SelectedMapItem = null;
    }

    ICommand _dialogSaveCommand;
    public ICommand DialogSaveCommand
    {
        get
        {
            return _dialogSaveCommand ??= new DelegateCommand(ExecuteDialogSaveCommand);
        }
    }

    ICommand _mapTypeChangeCommand;
    public ICommand MapTypeChangeCommand
    {
        get
        {
            return _mapTypeChangeCommand ??= new DelegateCommand<MapTypeEnum?>(ExecuteMapTypeChangeCommand);
        }
    }

    /// <summary>
    /// Gives the dialog a fresh default name when the map type changes. Image maps use the "Map"
    /// prefix and every other type uses "Geo Map". For example, with "Map1" and "Map2" in the list,
    /// choosing Image gives "Map3".
    /// </summary>
    private void ExecuteMapTypeChangeCommand(MapTypeEnum? mapType)
    {
        if (mapType == null)
        {
            return;
        }

        switch (mapType)
        {
            case MapTypeEnum.Image:
                _mapDialogVm.UpdateName(GetUniqueName("Map"));
                break;
            default:
                _mapDialogVm.UpdateName(GetUniqueName("Geo Map"));
                break;
        }
    }

    /// <summary>
    /// The dialog is hidden before the service calls, so a failed create gives no feedback here.
    /// The image file is uploaded only for image maps that came back with a non-empty id. The new
    /// id is then kept so the next stream rebuild selects the map.
    /// </summary>
    public async void ExecuteDialogSaveCommand()
    {
        try
        {
            var map = _mapDialogVm.GetMapModel();
            HideDialog(_dialogVm);

            if (map != null)
            {
                var mapResult = await _mapService.CreateMap(map);
                if (mapResult != null && mapResult.Id != Guid.Empty)
                {
                    if (map.MapType == MapTypeEnum.Image)
                    {
                        //upload map backing file
                        await _mapService.UploadMapFile(mapResult.Id, _mapDialogVm.ImagePath);
                    }
                    _toLoadAfterCreate = mapResult.Id;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Counts up from 1 until no existing name contains the candidate as a case-sensitive
    /// substring. Substring matching means "Geo Map1" also blocks "Map1", so with only "Geo Map1"
    /// present, the prefix "Map" returns "Map2".
    /// </summary>
    private string GetUniqueName(string name)
    {
        int i = 1;
        while (_itemsCollection.Any(v => v.Name.Contains($"{name}{i}")))
        {
            i++;
        }

        return $"{name}{i}";
    }

    ICommand _setMapToDirtyCommand;
    public ICommand SetMapToDirtyCommand
    {
        get
        {
            return _setMapToDirtyCommand ??= new DelegateCommand(ExecuteSetMapToDirty);
        }
    }

    /// <summary>
    /// Marks both this view model and the details as dirty, so the save and leave prompts treat the
    /// change as unsaved.
    /// </summary>
    private void ExecuteSetMapToDirty()
    {
        SetDirty();
        DetailsVm.SetDirtyStatus();
    }

    ICommand _dialogCancelCommand;
    public ICommand DialogCancelCommand
    {
        get
        {
            return _dialogCancelCommand ??= new DelegateCommand(ExecuteDialogCancelCommand);
        }
    }

    DelegateCommand<MapUpdateModel> _mapSaveCommand;
    public DelegateCommand<MapUpdateModel> MapSaveCommand
    {
        get
        {
            return _mapSaveCommand ??= new DelegateCommand<MapUpdateModel>(OnMapSaveCommand);
        }
    }

    /// <summary>
    /// The model is passed to the details before the service update. The replacement file is
    /// uploaded only after a successful update, and only if the file still exists. Change status is
    /// cleared only on success. The home-position alert reports the result whenever that was the
    /// operation, and the operation type is reset to None in every case.
    /// </summary>
    async void OnMapSaveCommand(MapUpdateModel model)
    {
        try
        {
            if (!_allowedMapResourceAccess)
            {
                ShowPermissionErrorDialog();
                return;
            }

            if (model != null)
            {
                DetailsVm.UpdatedModel(model);
                var result = await _mapService.UpdateMap(model);
                if(result)
                {
                    if (DetailsVm.IsFileReplaced && File.Exists(DetailsVm.ReplacedFilePath))
                    {
                        await _mapService.UploadMapFile(model.Id, DetailsVm.ReplacedFilePath);
                    }

                    DetailsVm.IsFileReplaced = false;
                    ResetChangeStatus();
                }

                if(DetailsVm.MapOperationType == MapOperationType.SetHomePos)
                {
                    if(result)
                    {
                        ShowHomePosSuccessDialog();
                    }
                    else
                    {
                        ShowHomePosErrorDialog();
                    }
                }

                DetailsVm.MapOperationType = MapOperationType.None;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Also clears the details' change status, so one call marks the whole section as saved.
    /// </summary>
    public override void ResetChangeStatus()
    {
        base.ResetChangeStatus();
        DetailsVm.ResetChangeStatus();
    }

    private void ExecuteDialogCancelCommand()
    {
        HideDialog(_dialogVm);
    }

    protected override async void ExecuteSaveSettings() => await SaveSettings();

    /// <summary>
    /// With several maps selected, only visibility is saved, through concurrent calls. The local
    /// models and details are updated only if every call returned true. With one map, an unsaved
    /// map (empty id) is created here. In either single-map case, the details are then asked to
    /// save.
    /// </summary>
    private async Task SaveSettings()
    {
        try
        {
            //determine if we are in a single map or multiple selections
            if (DetailsVm != null)
            {
                if (DetailsVm.AreMultipleSelected)
                {
                    //lets handle the multi-selection updates
                    var selectedItems = ItemsCollection.Where(v => v.IsSelected).ToList();

                    var results = await Task.WhenAll(selectedItems.Select(async v =>
                        {
                            return await _mapService.UpdatedMapVisibility(v.Id, DetailsVm.IsVisible);
                        }));

                    if (results?.All(r => r) ?? false)
                    {
                        //update the actual maps
                        selectedItems.ForEach(s => s.ResourceModel.Visible = DetailsVm.IsVisible);
                        ResetChangeStatus();
                        DetailsVm.Load(selectedItems.ToArray());
                    }

                    return;
                }
                else
                {
                    //lets handle the single model update
                    var map = DetailsVm.GetMapModel();
                    bool result = false;
                    if(map.Id == Guid.Empty)
                    {
                        var res = await _mapService.CreateMap(map);
                        if (res != null && res.Id != Guid.Empty)
                        {
                            result = true;
                        }
                    }
                    
                    if(result)
                    {
                        ResetChangeStatus();
                    }

                    DetailsVm.RequestSaveObject();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Saving from the leave dialog saves as the Save button does, and ends when that save has.
    /// </summary>
    public override Task Save(bool suppressSpinner) => SaveSettings();

    /// <summary>
    /// Reloads the details before clearing change status, so the discarded edits are not kept as
    /// the clean state.
    /// </summary>
    public override void Reset(bool suppressSpinner)
    {
        DetailsVm?.Reload();
        ResetChangeStatus();
    }

    /// <summary>
    /// The subscriptions end before the base disposal, so no stream callback runs against a
    /// disposed view model.
    /// </summary>
    public override void Dispose()
    {
        _disposables.Dispose();
        base.Dispose();
    }

    DelegateCommand<MapItemVm> _selectItemCommand;
    public DelegateCommand<MapItemVm> SelectItemCommand
    {
        get
        {
            return _selectItemCommand ??= new DelegateCommand<MapItemVm>(ExecuteSelectItemCommand);
        }
    }

    bool _ignoreSelectionChange = false;
    /// <summary>
    /// Clicking the only selected item does nothing. If the details hold unsaved edits, the save
    /// prompt decides whether the selection changes. Otherwise the current selection is cleared
    /// under the ignore flag, and selecting the target raises the handler once.
    /// </summary>
    private void ExecuteSelectItemCommand(MapItemVm ItemVm)
    {
        var origSelected = ItemsCollection.Where(v => v.IsSelected).ToList();
        //ignore if we are selecting the same item and is single
        if (origSelected.Count == 1 && origSelected.Any(v => v.Id == ItemVm.Id))
        {
            return;
        }

        //guard against muliple selections
        if (DetailsVm.IsDirty)
        {
            HandleMultiselectionNavigation(ItemVm);
        }
        else
        {
            _ignoreSelectionChange = true;
            ItemsCollection.Where(v => v.IsSelected).ToList().ForEach(v => v.IsSelected = false);
            _ignoreSelectionChange = false;
            ItemVm.IsSelected = true;
        }
    }

    /// <summary>
    /// Reacts only to IsSelected changes that are not being ignored. Deselecting an item while the
    /// details are dirty, or deselecting an unsaved new item, opens the save prompt. A selection
    /// made while no prompt is pending re-evaluates the selection, as does any other deselection. A
    /// selection made while a prompt is pending is ignored.
    /// </summary>
    private void ItemVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (!_ignoreSelectionChange && e.PropertyName == nameof(MapItemVm.IsSelected))
        {
            if (sender is MapItemVm mapItem && !mapItem.IsSelected)
            {
                //this course of action should only occur through the multiselection operation
                if (DetailsVm.IsDirty || mapItem.Id == Guid.Empty)
                {
                    HandleNavigation(mapItem);
                    return;
                }
            }

            //determine if we are in the selection mode
            if (sender is MapItemVm itemVm && itemVm.IsSelected && _tcs == null)
            {
                EvaluateSelection();
                return;
            }

            if (sender is MapItemVm item && !item.IsSelected)
            {
                EvaluateSelection();
            }
        }
    }

    /// <summary>
    /// Waits for the save dialog to complete _tcs. True saves, false discards through
    /// ResetDetailVm, and null cancels. On cancel, the item being left becomes the only selection
    /// again. After a save or discard, _tcs is cleared before EvaluateSelection so later selections
    /// are handled normally.
    /// </summary>
    async void HandleNavigation(MapItemVm itemVm)
    {
        try
        {
            _tcs = new();
            ShowDialog(SaveDialogVm);
            var state = await _tcs.Task;
            if (state is not null)
            {
                if (state.Value)
                {
                    await Save(true);
                }
                else
                {
                    ResetDetailVm(itemVm);
                    ResetChangeStatus();
                }
            }

            if (state is null)
            {
                ItemsCollection.ToList().ForEach(v => v.IsSelected = false);
                itemVm.IsSelected = true;
                _tcs = null;
                HideDialog(SaveDialogVm);
                return;
            }

            _tcs = null;
            itemVm.IsSelected = false;
            HideDialog(SaveDialogVm);
            EvaluateSelection();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Used when the user picks another item while edits are unsaved. The target was never
    /// selected, so on cancel the original selection is restored under the ignore flag. After a
    /// save or discard, _tcs is cleared before the target is selected, so that selection reaches
    /// the handler's EvaluateSelection branch.
    /// </summary>
    async void HandleMultiselectionNavigation(MapItemVm itemVm)
    {
        try
        {
            _tcs = new();
            ShowDialog(SaveDialogVm);
            var state = await _tcs.Task;
            if (state is not null)
            {
                if (state.Value)
                {
                    await Save(true);
                }
                else
                {
                    ResetDetailVm(itemVm);
                    ResetChangeStatus();
                }
            }

            if (state is null)
            {
                //remain in the current selection
                _ignoreSelectionChange = true;

                var origSelection = ItemsCollection.Where(v => v.IsSelected).ToList();
                ItemsCollection.ToList().ForEach(v => v.IsSelected = false);
                origSelection.ForEach(s => s.IsSelected = true);
                _ignoreSelectionChange = false;
                _tcs = null;
                HideDialog(SaveDialogVm);
                return;
            }

            _tcs = null;
            _ignoreSelectionChange = true;
            ItemsCollection.Where(v => v.IsSelected).ToList().ForEach(s => s.IsSelected = false);
            _ignoreSelectionChange = false;
            HideDialog(SaveDialogVm);
            itemVm.IsSelected = true;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// An unsaved new item is unsubscribed and dropped from the list, since there is nothing stored
    /// to revert to. A stored map is reverted by reloading the details through Reset.
    /// </summary>
    private void ResetDetailVm(MapItemVm itemVm)
    {
        if (itemVm is null)
        {
            return;
        }

        if (itemVm.Id == Guid.Empty)
        {
            itemVm.PropertyChanged -= ItemVm_PropertyChanged;
            ItemsCollection.Remove(itemVm);
        }
        else
        {
            Reset(true);
        }
    }

    /// <summary>
    /// Every selected item is passed to the details, so a multi-selection loads as a group. Change
    /// status is cleared afterwards so the freshly loaded values start clean. With nothing
    /// selected, the details keep their current content.
    /// </summary>
    void LoadSelectedMap()
    {
        var items = ItemsCollection.Where(v => v?.IsSelected ?? false).ToArray();
        if (items is not null && items.Any())
        {
            //unregister so we can set properties without toggling the dirty state
            RegisterObject(DetailsVm, true);
            DetailsVm.Load(items);
            RegisterObject(DetailsVm, false);
            ResetChangeStatus();
        }
    }
}

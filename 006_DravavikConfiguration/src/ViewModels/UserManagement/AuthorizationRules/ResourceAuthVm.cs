/*
 * Edits the per-resource permissions of one authorization role. The latest resource list and
 * resource-group tree are combined and sampled at most once a second, and each sample discards and
 * rebuilds one item view model per valid resource plus two trees over them: the group hierarchy
 * and a grouping by display category. After the rebuild, the current role is loaded again into the
 * new items. Property changes on items go through a subject and are handled in 500 ms batches that
 * keep the view flag and feature flags consistent, and GetModel turns the flags back into
 * permission strings. SubscribeOnLoad starts both pipelines, and CleanUp disposes them together
 * with the item view models.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;
using static System.String;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

/// <summary>
/// Holds two prebuilt trees over the same per-device items: the resource-group hierarchy
/// (_groupTreeRoot, _groupTreeItems) and a flat grouping by display category (_categoryTreeRoot,
/// _categoryTreeItems). ShowInGroup chooses which one is shown.
/// </summary>
public class ResourceAuthVm : ChangeNotifier
{
    private readonly ISystemLogger _logger;
    private readonly IResourceService _resourceService;
    private readonly IResourceVmFactory _resourceVmFactory;

    /// <summary>
    /// Both roots are switched to multi-select in the constructor; AssignView decides which one is
    /// bound as SelectedResourceTreeRoot.
    /// </summary>
    private readonly ResourceTreeRoot _groupTreeRoot = new();
    private readonly ResourceTreeRoot _categoryTreeRoot = new();
    /// <summary>
    /// Rebuilt on every resource sample, possibly from parallel threads, so every access locks on
    /// the list itself.
    /// </summary>
    private readonly List<AuthTreeItemVm> _authTreeItemVms = [];
    /// <summary>
    /// Leaf items from the latest sample; the previous set is disposed only after the new trees are
    /// built.
    /// </summary>
    private List<ICollectionObject> _allCollectionObjects;
    private bool _allSelected;

    private List<ICollectionObject> _groupTreeItems;
    private List<ICollectionObject> _categoryTreeItems;

    private CompositeDisposable _disposables = [];
    private string _filterText = Empty;
    /// <summary>
    /// Current nesting depth while GetResourceTreeGroupItem recurses; it is raised on entry to a
    /// non-empty group and lowered again on exit.
    /// </summary>
    private int _index;
    private bool _isCopyFromSuperRole;
    private bool _isDefaultRole;
    private bool _isExpanded;
    /// <summary>
    /// Set only while ProcessPropChange assigns the cascaded flags, and checked before each batch
    /// entry is handled.
    /// </summary>
    private bool _isPropertyChangeRequested;
    private bool _multipleSelected;
    private AuthorizationRole _permission;
    private ResourceTreeRoot _selectedResourceTreeRoot;
    /// <summary>
    /// Carries (item, property name) pairs from Tgi_PropertyChanged to the 500 ms buffer created in
    /// SubscribeOnLoad.
    /// </summary>
    private readonly Subject<Tuple<AuthTreeItemVm, string>> _subject = new();
    private bool _showInGroup;
    /// <summary>
    /// True while UpdateChildSelection sets many items, so VOnPropertyChanged does not recompute
    /// AllSelected for each one.
    /// </summary>
    private bool _skipUpdate;

    public ResourceAuthVm(IResourceService resourceService,
        IResourceVmFactory resourceVmFactory,
        ISystemLogger logger)
    {
        _resourceService = resourceService;
        _resourceVmFactory = resourceVmFactory;
        _logger = logger;
        _groupTreeRoot.IsMultiSelect = true;
        _categoryTreeRoot.IsMultiSelect = true;
    }

    public bool AllSelected
    {
        get => _allSelected;
        // Storing a value also pushes it to every top-level item of the tree that is shown.
        set => SetProperty(ref _allSelected, value, () => { UpdateChildSelection(_allSelected); });
    }

    public bool IsDefaultRole
    {
        get => _isDefaultRole;
        set => SetProperty(ref _isDefaultRole, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public bool MultipleSelected
    {
        get => _multipleSelected;
        set => SetProperty(ref _multipleSelected, value);
    }

    /// <summary>
    /// The command parameter is converted to a string and parsed as a ResourcePermission name in
    /// ToggleResourceFeature; CanExecuteFeatureCommand always returns true.
    /// </summary>
    public DelegateCommand<object> OffSelectedFeatureCommand =>
        field ??= new DelegateCommand<object>(ExecuteFeatureOffCommand, CanExecuteFeatureCommand);

    public DelegateCommand<object> OnSelectedFeatureCommand =>
        field ??= new DelegateCommand<object>(ExecuteFeatureOnCommand, CanExecuteFeatureCommand);

    public ICollectionView ResourceCollectionView
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public ResourceTreeRoot SelectedResourceTreeRoot
    {
        get => _selectedResourceTreeRoot;
        set => SetProperty(ref _selectedResourceTreeRoot, value);
    }

    public bool ShowInGroup
    {
        get => _showInGroup;
        set => SetProperty(ref _showInGroup, value);
    }

    /// <summary>
    /// The parameter is compared with bool.TrueString, so "True" selects the category view, any
    /// other non-null string selects the group view, and null is ignored.
    /// </summary>
    public DelegateCommand<string> ToggleResourceGroupCommand =>
        field ??= new DelegateCommand<string>(ExecuteToggleResourceGroup);

    /// <summary>
    /// Leaf items are marked as not affected by visibility.
    /// </summary>
    public static ICollectionObject GetResourceTreeItem(AuthTreeItemVm authTreeItemVm,
        ResourceModel resourceModel, ISystemLogger systemLogger, IResourceVmFactory resourceVmFactory)
    {
        return new AuthTreeItem(authTreeItemVm, resourceModel, systemLogger, resourceVmFactory)
        {
            IsAffectedByVisibility = false
        };
    }

    /// <summary>
    /// Used both to filter the incoming resource models and to decide whether a group child is a
    /// resource; null and unlisted types give false.
    /// </summary>
    public static bool IsValidGroupResource(ResourceType? resourceType)
    {
        if (resourceType == null) return false;
        return resourceType.Value switch
        {
            ResourceType.Camera or ResourceType.VideoQuad or ResourceType.Map or ResourceType.VideoOutput or ResourceType.AlarmOutput
                or ResourceType.AcsReader or ResourceType.AcsSouthBoundPort or ResourceType.AcsSouthBoundSite or ResourceType.AcsSouthBoundCard
                or ResourceType.Sequence or ResourceType.DataFeed or ResourceType.PresetTour or ResourceType.ResourceGroup => true,
            _ => false
        };
    }

    /// <summary>
    /// Unlike LoadRoleInfo, this reloads the items without resetting their changes or rewiring
    /// handlers, and it does not store isCopyFromSuperRole, so a later RestoreState uses the flag
    /// from the last LoadRoleInfo call.
    /// </summary>
    public void CopyRoleInfo(AuthorizationRole auth, bool isDefaultRole, bool isCopyFromSuperRole = false)
    {
        _permission = auth;
        IsDefaultRole = isDefaultRole;
        // With a null role the default flag is still stored, but the items keep their current
        // state.
        if (_permission == null) return;
        GetAuthTreeItemVms().ForEach(v => { v.LoadModel(_permission, _isDefaultRole, isCopyFromSuperRole); });
        _selectedResourceTreeRoot?.ItemsView?.Refresh();
    }

    public override void Dispose()
    {
        _disposables?.Dispose();
        base.Dispose();
    }

    public void Filter(string filter)
    {
        _filterText = filter;
        MarkAndApply();
    }

    /// <summary>
    /// Builds one group node recursively. Children that resolve to a valid resource with an item
    /// view model become leaves; every other child is treated as a subgroup. Depth trace: a top
    /// call with _index 0 keeps idx 0, so the group gets depth -1, _index becomes 1, and its leaves
    /// get depth 0. A nested call then sees idx 1, so its group gets depth 0 and its leaves depth
    /// 1.
    /// </summary>
    public AuthTreeGroupItem GetResourceTreeGroupItem(ResourceGroupModel model, Dictionary<Guid, ResourceModel> resourceModels,
        ISystemLogger logger = null)
    {
        var idx = _index;
        var resourceGroupModels = model?.Children?.Where(v => v != null).OrderBy(o => o.Order).ToList();
        // A group without children returns before the increment, so there is nothing to undo at
        // the end.
        if (resourceGroupModels is { Count: > 0 }) _index++;
        else return null;
        var items = resourceGroupModels.Select(v =>
            {
                var resourceModel = ValidateResourceGroup.Invoke(v, resourceModels);
                ICollectionObject s = null;
                if (resourceModel != null)
                {
                    // Linear search over a copy of the item list; a resource with no matching item
                    // view model is dropped.
                    var authTreeItemVm = GetAuthTreeItemVms().FirstOrDefault(k => k?.Id == resourceModel.Id);
                    if (authTreeItemVm != null)
                    {
                        s = GetResourceTreeItem(authTreeItemVm, resourceModel, logger, _resourceVmFactory);
                        s.Depth = _index - 1;
                    }
                }
                else
                {
                    s = GetResourceTreeGroupItem(v, resourceModels, logger);
                }

                return s;
            })
            .Where(v => v != null).ToList();
        var resourceTreeGroupItem = new AuthTreeGroupItem
        {
            Items = items,
            ResourceGroupModel = model,
            Depth = idx - 1,
            Type = model.Name
        };
        resourceTreeGroupItem.MapChildren();
        if (resourceGroupModels is { Count: > 0 }) _index--;
        // Null is returned when every child was filtered out, so empty subgroups vanish from the
        // tree.
        return resourceTreeGroupItem.Items == null || !resourceTreeGroupItem.Items.Any() ? null : resourceTreeGroupItem;
    }

    public void LoadResources()
    {
        // CombineLatest emits once both streams have produced a value and again on any later
        // change; Sample passes on only the latest pair in each one-second window.
        _disposables.Add(_resourceService.ResourceStream.CombineLatest(_resourceService.ResourceGroupStream,
                (r, rg) => (r, rg))
            .Sample(TimeSpan.FromSeconds(1))
            .Subscribe(ProcessResources));
    }

    /// <summary>
    /// Also remembers the copy flag, which RestoreState reuses after each rebuild.
    /// </summary>
    public void LoadRoleInfo(AuthorizationRole auth, bool isDefaultRole, bool isCopyFromSuperRole = false)
    {
        _permission = auth;
        IsDefaultRole = isDefaultRole;
        _isCopyFromSuperRole = isCopyFromSuperRole;
        if (_permission == null) return;
        GetAuthTreeItemVms().ForEach(v =>
        {
            // The handler is removed while the item is reset and loaded, so the load's own
            // property changes are not queued as user edits; it is attached again afterwards.
            v.PropertyChanged -= Tgi_PropertyChanged;
            v.ResetChanges();
            v.LoadModel(_permission, _isDefaultRole, isCopyFromSuperRole);
            v.PropertyChanged += Tgi_PropertyChanged;
            v.RegisterProp();
            RegisterObject(v);
        });
        try
        {
            // The refresh is guarded because the view may be in use or rebuilt when a role is
            // loaded.
            _selectedResourceTreeRoot?.ItemsView?.Refresh();
        }
        catch (Exception e)
        {
            _logger.Error("Error occurred in LoadRoleInfo method...", e);
        }
    }

    public void ResetChanges()
    {
        ResetSelection();
        ClearRegistries();
        SetDirty(false);
    }

    public void SubscribeOnLoad()
    {
        // CleanUp sets the set to null, so it is recreated here before the subscriptions are
        // added.
        _disposables ??= [];
        _disposables.Add(_subject.Buffer(TimeSpan.FromMilliseconds(500))
            .Subscribe(v =>
            {
                // Buffer emits a list every 500 ms even when it is empty; an empty list passes
                // through ProcessPropChange without effect.
                var values = v.ToList();
                ProcessPropChange(values);
            }));
        LoadResources();
    }

    /// <summary>
    /// Disposes the subscriptions first, so no sample or batch touches the item view models while
    /// they are being disposed.
    /// </summary>
    internal void CleanUp()
    {
        _disposables?.Dispose();
        _disposables = null;
        lock (_authTreeItemVms)
        {
            _authTreeItemVms.ForEach(vm =>
            {
                vm.PropertyChanged -= Tgi_PropertyChanged;
                vm.Dispose();
            });
            _authTreeItemVms.Clear();
        }
    }

    /// <summary>
    /// Only items with view enabled are returned, and ViewResource is always appended last.
    /// Example: an item with Live and PTZ enabled and supported gives "Live,PTZ,ViewResource".
    /// </summary>
    internal List<ResPermissions> GetModel()
    {
        var result = GetAuthTreeItemVms().Where(r => r.IsViewEnable).ToList();
        return result.Select(v =>
        {
            var lst = new List<ResourcePermission>();
            if (v.IsLiveEnable && v.IsLiveSupported) lst.Add(ResourcePermission.Live);
            if (v.IsPlaybackEnable && v.IsLiveSupported) lst.Add(ResourcePermission.Playback);
            if (v.IsPTZEnable && v.IsPTZSupported) lst.Add(ResourcePermission.PTZ);
            if (v.IsAuxEnable && v.IsAuxSupported) lst.Add(ResourcePermission.AUX);
            lst.Add(ResourcePermission.ViewResource);
            var resPermissions = new ResPermissions
            {
                ResourceId = v.Id.ToString(),
                Permission = string.Join(',', lst.ToArray())
            };
            return resPermissions;
        }).ToList();
    }

    /// <summary>
    /// Returns the top-level children of the root group. Any group whose Type is "UNGROUPED" is
    /// moved to the front, and if there are several of them they end up in reverse order. A null
    /// input gives an empty list.
    /// </summary>
    private static List<ICollectionObject> GetGroupTreeItems(AuthTreeGroupItem resourceTreeGroupItem)
    {
        List<ICollectionObject> lst = [];
        resourceTreeGroupItem?.Items?.ForEach(x =>
        {
            switch (x)
            {
                case AuthTreeGroupItem { Type: "UNGROUPED" } item:
                    lst.Insert(0, item);
                    break;
                default:
                    lst.Add(x);
                    break;
            }
        });
        return lst;
    }

    /// <summary>
    /// Items without a display category are left out, and every included item is unselected. Groups
    /// are ordered by category and items by name, ignoring case.
    /// </summary>
    private static List<AuthTreeGroupItem> GetCategoryTreeItems(IEnumerable<ICollectionObject> collection)
    {
        var vms = collection.Where(x => !IsNullOrWhiteSpace(x?.DisplayCategory)).ToList();
        vms.ForEach(v => { v.IsSelected = false; });
        return vms.GroupBy(item => item.DisplayCategory)
            .OrderBy(g => g.Key)
            .Select(g => new AuthTreeGroupItem
            {
                Type = g.Key,
                Items = g.ToList().OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList(),
                ResourceModel = null
            }).ToList();
    }

    private static bool IsValidResource(ResourceType? resourceType)
    {
        if (resourceType == null) return false;
        return true;
    }

    private void AssignView()
    {
        // Need to reset the select all indicator and un-check all checkboxes before changing view
        AllSelected = false;
        UpdateChildSelection(false);
        // assign view
        SelectedResourceTreeRoot = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;
        HideProgressSpinner();
    }

    private async Task CalculateGroupTreeItems(List<ICollectionObject> resourceCollection,
        IEnumerable<ResourceModel> models, ResourceGroupModel resourceGroupModel)
    {
        // ToDictionary throws on duplicate resource IDs; the exception reaches the catch in
        // ProcessResources.
        var resourceModels = models.ToDictionary(v => v.Id, v => v);
        AuthTreeGroupItem newResItem = GetResourceTreeGroupItem(resourceGroupModel, resourceModels, _logger);

        // reset the data binding
        _groupTreeItems?.ForEach(v => v.PropertyChanged -= VOnPropertyChanged);
        _categoryTreeItems?.ForEach(v => v.PropertyChanged -= VOnPropertyChanged);

        _groupTreeItems?.ForEach(v => v.Dispose());
        _groupTreeItems = GetGroupTreeItems(newResItem);
        newResItem?.Dispose(false);
        _groupTreeItems.ForEach(v => v.CreateView());

        _categoryTreeItems?.ForEach(v => v.Dispose());
        _categoryTreeItems = GetCategoryTreeItems(resourceCollection).OrderBy(v => v.Type).Cast<ICollectionObject>().ToList();
        _categoryTreeItems.ForEach(v => v.CreateView());

        // Handlers are attached only after both new lists exist, because VOnPropertyChanged reads
        // the shown root.
        _groupTreeItems.ForEach(v => v.PropertyChanged += VOnPropertyChanged);

        _categoryTreeItems.ForEach(v => v.PropertyChanged += VOnPropertyChanged);
        await MaterializeViews();
    }

    private async Task CalculateTreeItems(List<ResourceModel> models, ResourceGroupModel resourceGroupModel,
        bool considerSpecialGroups)
    {
        // filter special groups
        var resourceCollection = considerSpecialGroups
            ? _allCollectionObjects
            : _allCollectionObjects.Where(v => !ResourceHelper.IsSpecialGroupCategory(v.ResourceType)).ToList();
        await CalculateGroupTreeItems(resourceCollection, models, resourceGroupModel);
        await ConstructCollectionView();
    }

    private static bool CanExecuteFeatureCommand(object permission)
    {
        return true;
    }

    private async Task ConstructCollectionView()
    {
        // construct view in background
        await Task.Run(() =>
        {
            _groupTreeRoot.MarkAndApply(_filterText);
            _categoryTreeRoot.MarkAndApply(_filterText);
            AssignView();
        });
        RestoreState();
    }

    private void ExecuteFeatureOffCommand(object permission)
    {
        ToggleResourceFeature(permission?.ToString(), false);
    }

    private void ExecuteFeatureOnCommand(object permission)
    {
        ToggleResourceFeature(permission?.ToString(), true);
    }

    private async void ExecuteToggleResourceGroup(string val)
    {
        try
        {
            if (val == null) return;
            // The tree is collapsed during the switch and expanded again inside the background
            // step.
            IsExpanded = false;
            var flag = val == bool.TrueString;
            // The filter is cleared only when the view actually changes. Filter chooses its root
            // before ShowInGroup is updated, and the background step then applies the text to both
            // roots.
            if (ShowInGroup != flag) Filter(Empty);
            ShowInGroup = flag;
            await Task.Run(() =>
            {
                // construct view in background
                // construct a new view here
                _groupTreeRoot.MarkAndApply(_filterText);
                _categoryTreeRoot.MarkAndApply(_filterText);
                AssignView();
                IsExpanded = true;
            });
        }
        catch (Exception e)
        {
            _logger.Error("Error occurred in ExecuteToggleResourceGroup method...", e);
        }
    }

    private List<AuthTreeItemVm> GetAuthTreeItemVms()
    {
        // The list is cleared and refilled on the timer thread while the UI and the change batch
        // read it, so it is copied under the lock GetTreeItemVm takes.
        lock (_authTreeItemVms)
        {
            return _authTreeItemVms.ToList();
        }
    }

    /// <summary>
    /// Flattens the items of the ResourceTreeGroupItem entries in the shown view; it returns null
    /// when no view is bound.
    /// </summary>
    private List<ICollectionObject> GetResourceList()
    {
        var collectionView = _selectedResourceTreeRoot?.ItemsView;
        if (collectionView == null) return null;
        var list = collectionView.SourceCollection.OfType<ResourceTreeGroupItem>().ToList();
        if (list == null) return null;
        return list.SelectMany(v => v.Items).ToList();
    }

    /// <summary>
    /// Called from Parallel.ForEach, hence the lock around the shared add.
    /// </summary>
    private AuthTreeItemVm GetTreeItemVm(ResourceModel r)
    {
        var tiVm = new AuthTreeItemVm(r);
        lock (_authTreeItemVms)
        {
            _authTreeItemVms.Add(tiVm);
        }

        return tiVm;
    }

    private async void MarkAndApply()
    {
        try
        {
            // Only the visible root is filtered, without selecting matches; Refresh runs after the
            // await completes.
            var resourceTreeRoot = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;
            await Task.Run(() => { resourceTreeRoot.MarkAndApply(_filterText, selectAll: false); });
            resourceTreeRoot.Refresh();
        }
        catch (Exception e)
        {
            _logger.Error("Error occurred in MarkAndApply method...", e);
        }
    }

    private async Task MaterializeViews()
    {
        await _groupTreeRoot.MaterializeViews(_groupTreeItems);
        await _categoryTreeRoot.MaterializeViews(_categoryTreeItems);
    }

    /// <summary>
    /// Keeps the flags consistent. Turning view on or off sets all four features to the same value,
    /// and enabling any supported feature turns view on, with playback counted when live is
    /// supported. Example: turning view off clears the four features; those changes come back in a
    /// later batch, and since none is enabled, view is left off.
    /// </summary>
    private void ProcessPropChange(List<Tuple<AuthTreeItemVm, string>> v)
    {
        foreach (var (tgi, propName) in v)
        {
            if (tgi != null && _isPropertyChangeRequested == false)
            {
                if (propName == "IsViewEnable")
                {
                    _isPropertyChangeRequested = true;
                    tgi.IsAuxEnable = tgi.IsPTZEnable = tgi.IsLiveEnable = tgi.IsPlaybackEnable = tgi.IsViewEnable;
                    _isPropertyChangeRequested = false;
                }
                else if (propName is "IsAuxEnable" or "IsLiveEnable" or "IsPlaybackEnable" or "IsPTZEnable")
                {
                    _isPropertyChangeRequested = true;
                    if ((tgi.IsAuxSupported && tgi.IsAuxEnable) ||
                        (tgi.IsLiveSupported && tgi.IsLiveEnable) ||
                        (tgi.IsPTZSupported && tgi.IsPTZEnable) ||
                        (tgi.IsLiveSupported && tgi.IsPlaybackEnable))
                        tgi.IsViewEnable = true;
                    _isPropertyChangeRequested = false;
                }

                // Recomputed after each handled entry: true when more than one item view model is
                // selected.
                MultipleSelected = GetAuthTreeItemVms().Count(k => k is { IsSelected: true }) > 1;
            }
        }
    }

    /// <summary>
    /// Returns the resource model only when the child's ID is among the models and its type passes
    /// IsValidGroupResource; otherwise the caller treats the child as a subgroup.
    /// </summary>
    static readonly Func<ResourceGroupModel, Dictionary<Guid, ResourceModel>, ResourceModel> ValidateResourceGroup = (v, resourceModels) =>
    {
        ResourceModel resourceModel = null;
        if (resourceModels.TryGetValue(v.Id, out var rm) &&
            IsValidGroupResource(v.Type))
            resourceModel = rm;
        return resourceModel;
    };

    private async void ProcessResources((List<ResourceModel> r, ResourceGroupModel rg) v)
    {
        try
        {
            var (models, resourceGroupModel) = v;
            // An empty model list or a group tree without children keeps the current trees
            // unchanged.
            if (models is not { Count: > 0 } || resourceGroupModel?.Children is not { Count: > 0 }) return;
            var source = models.Where(k => IsValidGroupResource(k.ResourceType)).ToList();
            var vms = new ConcurrentBag<ICollectionObject>();
            // Old item view models are unhooked and disposed before new ones are added, so events
            // from stale items stop reaching the subject.
            lock (_authTreeItemVms)
            {
                _authTreeItemVms.ForEach(vm =>
                {
                    vm.PropertyChanged -= Tgi_PropertyChanged;
                    vm.Dispose();
                });
                _authTreeItemVms.Clear();
            }
            // Items are built in parallel. GetTreeItemVm locks the shared list, and the bag's
            // order is unspecified; GetCategoryTreeItems sorts afterwards.
            Parallel.ForEach(source, s =>
            {
                var vm = GetResourceTreeItem(GetTreeItemVm(s), s, _logger, _resourceVmFactory);
                vms.Add(vm);
            });
            // The previous leaf items stay alive until the new trees are built, and only then are
            // they disposed.
            var oldCollectionObjects = _allCollectionObjects;
            _allCollectionObjects = vms.ToList();
            await CalculateTreeItems(source, resourceGroupModel, true);
            oldCollectionObjects?.ForEach(k => k.Dispose());
        }
        catch (Exception e)
        {
            _logger.Error("Error occurred in ProcessResources method...", e);
        }
    }

    private void ResetSelection()
    {
        // Setting AllSelected to false already clears the children through its setter; otherwise
        // the root unselects its items directly.
        if (AllSelected) AllSelected = false;
        else SelectedResourceTreeRoot?.SelectItems(false);
    }

    private void RestoreState()
    {
        // A rebuild creates fresh item view models, so the stored role is loaded into them again.
        // The tree is collapsed, then expanded after 500 ms, and the change is raised once more
        // explicitly.
        if (_permission == null) return;
        IsExpanded = false;
        LoadRoleInfo(_permission, IsDefaultRole, _isCopyFromSuperRole);
        Task.Run(async () =>
        {
            await Task.Delay(500);
            IsExpanded = true;
            RaisePropertyChanged(nameof(IsExpanded));
        });
    }

    private void Tgi_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // A sender that is not an AuthTreeItemVm is queued as null, and ProcessPropChange skips
        // it.
        var tgi = sender as AuthTreeItemVm;
        _subject.OnNext(new Tuple<AuthTreeItemVm, string>(tgi, e.PropertyName));
    }

    private void ToggleResourceFeature(string permission, bool isEnable)
    {
        // Only selected items are changed. A name that does not parse, or a permission without a
        // case here, leaves everything as it is.
        var items = GetAuthTreeItemVms().Where(v => v.IsSelected).ToList();
        if (!Enum.TryParse(permission, out ResourcePermission p)) return;
        switch (p)
        {
            case ResourcePermission.AUX:
                items.ForEach(s => s.IsAuxEnable = isEnable);
                break;
            case ResourcePermission.Live:
                items.ForEach(s => s.IsLiveEnable = isEnable);
                break;
            case ResourcePermission.Playback:
                items.ForEach(s => s.IsPlaybackEnable = isEnable);
                break;
            case ResourcePermission.PTZ:
                items.ForEach(s => s.IsPTZEnable = isEnable);
                break;
            case ResourcePermission.ViewResource:
                items.ForEach(s => s.IsViewEnable = isEnable);
                break;
        }
    }

    private void UpdateChildSelection(bool state)
    {
        if (SelectedResourceTreeRoot == null) return;
        // Only the top-level items of the shown tree's list are set.
        var lst = SelectedResourceTreeRoot == _groupTreeRoot ? _groupTreeItems : _categoryTreeItems;
        _skipUpdate = true;
        foreach (var item in lst)
        {
            item.IsSelected = state;
        }

        _skipUpdate = false;
    }

    private void VOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Selecting many items at once through UpdateChildSelection would otherwise rescan the
        // view for each item.
        if (_skipUpdate) return;
        if (e.PropertyName == nameof(ICollectionObject.IsSelected))
        {
            // True only when every item in the shown view is selected, and also when the view is
            // empty. Example: with three items and the second one unselected, the loop stops at
            // the second item and gives false.
            var isSlAll = true;
            foreach (var item in SelectedResourceTreeRoot.ItemsView)
            {
                if (item is not ICollectionObject c) continue;
                isSlAll = c.IsSelected;
                if (!isSlAll) break;
            }

            // The field is set directly, so the AllSelected setter does not push the value back
            // down to the children.
            _allSelected = isSlAll;
            RaisePropertyChanged(nameof(AllSelected));
        }
    }
}

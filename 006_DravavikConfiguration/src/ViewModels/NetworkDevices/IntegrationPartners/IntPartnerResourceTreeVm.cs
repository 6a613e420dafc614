/*
 * Builds and drives a two-view tree of integration partner resources: one view follows the
 * resource group model hierarchy, the other groups items by display category. LoadPartnerResources
 * stores the resource list and subscribes to the sampled group stream. Each sample runs
 * ProcessResources, which wraps the valid resources in tree items, rebuilds both item lists, adds
 * or removes the special groups, materializes both roots and filters them. ShowInGroup picks the
 * visible root: false gives the group tree and true the category tree. Filtering, select-all and
 * selection transfer act on that root, with selection changes posted to the WPF dispatcher.
 */
using DynamicData;
using Prism.Commands;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using static Dravavik.Common.Modules;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

public class IntPartnerResourceTreeVm : ChangeNotifier
{
    private bool _showInGroup;

    /// <summary>
    /// ShowNumericId starts from the local monitor setting and falls back to false when the service
    /// or any settings level is null.
    /// </summary>
    public IntPartnerResourceTreeVm(
        IResourceService resourceService, 
        IUserSettingsService userSettingsService,
        IResourceVmFactory resourceVmFactory,
        ILoggerFactory loggerFactory)
    {
        _resourceService = resourceService;
        _userSettingsService = userSettingsService;
        _resourceVmFactory = resourceVmFactory;
        _logger = loggerFactory.GetSystemLogger(Dravavik.Common.Modules.ConfigModule);

        ShowNumericId = _userSettingsService?.UserSettings?.LocalSettings?.IsShowNumericIDsOnMonitors ?? default;
        IsExpanded = false;
    }

    public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??= new DelegateCommand(ExecuteClearFilterText);

    public string FilterText
    {
        get => _filterText;
        set
        {
            // The callback re-filters the visible root in the background and expands the tree so
            // matches are visible. ExecuteToggleResourceGroup writes the backing field directly so
            // this callback does not run.
            SetProperty(ref _filterText, value, () =>
            {
                MarkAndApply();
                IsExpanded = true;
            });
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public ICommand SelectAllItemsCommand => _selectAllItemsCommand ??= new DelegateCommand<bool?>(ExecuteSelectAllItemsCommand);

    public ICommand SelectedItemCommand { get; set; }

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

    public bool ShowNumericId
    {
        get => _showNumericId;
        set => SetProperty(ref _showNumericId, value);
    }

    public DelegateCommand<string> ToggleResourceGroupCommand => _toggleResourceGroupCommand ??= new DelegateCommand<string>(ExecuteToggleResourceGroup);

    public ICommand ToggleSliderCommand => _toggleSliderCommand ??= new DelegateCommand(() => IsExpanded = !IsExpanded);

    /// <summary>
    /// Wraps one resource model in a leaf tree item. It is used both by the parallel build in
    /// ProcessResources and by the recursive group build.
    /// </summary>
    public static ICollectionObject GetResourceTreeItem(ResourceModel resourceModel, ISystemLogger systemLogger, IResourceVmFactory resourceVmFactory)
    {
        return new ResourceTreeItem(resourceModel, systemLogger, resourceVmFactory);
    }

    /// <summary>
    /// Special groups are disposed here because they are also held in both item lists. Disposing
    /// _disposables ends the stream subscription, so no further ProcessResources runs start.
    /// </summary>
    public override void Dispose()
    {
        _specialGroups?.ForEach(v => v.Dispose());
        _specialGroups = null;
        _disposables?.Dispose();
        _initialStateSubscription?.Dispose();
        _initialStateSubscription = null;
    }

    /// <summary>
    /// Recursively converts a group model into a group item, using _index as the current nesting
    /// depth. Children are sorted by Order. A child whose id is in resourceModels and whose type
    /// passes the group-resource check becomes a leaf; any other child is built as a subgroup.
    /// Filtered children and empty subgroups are dropped, and a group with no remaining items
    /// yields null.
    /// </summary>
    public ResourceTreeGroupItem GetResourceTreeGroupItem(
        ResourceGroupModel? model, 
        Dictionary<Guid, ResourceModel> resourceModels, 
        ISystemLogger? logger = null)
    {
        // Example: the top call starts with _index 0, so its leaves get Depth 0 and the group
        // itself gets -1. A subgroup reached from it sees _index 1, so its leaves get Depth 1 and
        // the subgroup gets 0.
        var depth = _index;
        var models = model?.Children?.Where(v => v != null)
            .OrderBy(o => o.Order)
            .ToList();

        // A model with no non-null children returns before _index is incremented, which keeps the
        // counter balanced for the caller.
        if (models != null && models.Any())
        {
            _index++;
        }
        else
        {
            return null;
        }

        var resources = models.Select(v =>
        {
            var resourceModel = ValidateResourceGroup(v, resourceModels);

            ICollectionObject childResource;

            if (resourceModel != null)
            {
                childResource = GetResourceTreeItem(resourceModel, logger, _resourceVmFactory);
                childResource.SelectedItemCommand = SelectedItemCommand;
                childResource.Depth = _index - 1;
            }
            else
            {
                childResource = GetResourceTreeGroupItem(v, resourceModels, logger);
            }

            if (childResource == null)
            {
                return null;
            }

            return childResource.IsFiltered ? null : childResource;
        }).Where(v => v != null).ToList();

        var resourceTreeGroupItem = new ResourceTreeGroupItem()
        {
            Items = resources,
            ResourceGroupModel = model,
            Depth = depth - 1,
            Type = model.Name
        };

        resourceTreeGroupItem.MapChildren();

        // Restores the depth counter for the caller. models is known to be non-empty at this
        // point.
        if (models != null && models.Any())
        {
            _index--;
        }

        return !resourceTreeGroupItem.Items.Any() ? null : resourceTreeGroupItem;
    }

    public List<Guid>? GetSelectedItemList()
    {
        return SelectedResourceTreeRoot?.GetSelectedItemList();
    }

    public void LoadPartnerResources(IReadOnlyList<ResourceModel> resourceModels)
    {
        _resources = resourceModels;
        LoadResources();
    }

    /// <summary>
    /// The root is chosen from the mode at the time of the call, and the selection itself is posted
    /// to the UI dispatcher. Nothing happens when there is no current application.
    /// </summary>
    public void SelectItems(List<Guid> ids)
    {
        var selectedTreeRoot = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;
        Application.Current?.Dispatcher?.BeginInvoke(() => selectedTreeRoot.SelectItems(ids));
    }

    /// <summary>
    /// Builds one artificial group for each DisplayCategory found among the special-group-category
    /// items.
    /// </summary>
    private static List<ICollectionObject> GetAdditionalResourceGroups(IEnumerable<ICollectionObject> allObjects)
    {
        return allObjects
            .Where(m => m.ResourceType.IsSpecialGroupCategory())
            .GroupBy(v => v.DisplayCategory)
            .Select(v =>
            {
                var item = new ResourceTreeGroupItem
                {
                    IsArtificialGroup = true,
                    Items = v.ToList(),
                    Type = v.Key,
                };

                item.MapChildren();

                return item;
            })
            .ToList<ICollectionObject>();
    }

    /// <summary>
    /// Flattens the top level of the built group tree and moves groups typed "UNGROUPED" to the
    /// front. When there are several, each is inserted ahead of the previous one. A null tree gives
    /// an empty list.
    /// </summary>
    private static List<ICollectionObject> GetGroupTreeItems(ResourceTreeGroupItem resourceTreeGroupItem)
    {
        var lst = new List<ICollectionObject>();
        resourceTreeGroupItem?.Items?.ForEach(x =>
        {
            if (x is ResourceTreeGroupItem { Type: "UNGROUPED" } r)
            {
                lst.Insert(0, r);
            }
            else
            {
                lst.Add(x);
            }
        });
        return lst;
    }

    /// <summary>
    /// Drops items with a blank category and special-group items, then clears their selection. The
    /// rest are grouped by DisplayCategory in key order, with items sorted by name ignoring case.
    /// Example: B (Cams), a (Cams) and c (Audio) give Audio:[c], then Cams:[a, B].
    /// </summary>
    private static List<ICollectionObject> GetCategoryTreeItems(IEnumerable<ICollectionObject> collection)
    {
        var resources = collection.Where(x => !string.IsNullOrWhiteSpace(x?.DisplayCategory) &&
                                              !x.ResourceType.IsSpecialGroupCategory()).ToList();

        resources.ForEach(v => v.IsSelected = false);

        return resources.GroupBy(item => item.DisplayCategory)
            .OrderBy(g => g.Key)
            .Select(g => new ResourceTreeGroupItem
            {
                Type = g.Key,
                Items = g.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList(),
                ResourceModel = null
            }).ToList<ICollectionObject>();
    }

    /// <summary>
    /// Only these resource types get tree items in ProcessResources; null is rejected.
    /// </summary>
    private static bool IsValidResource(ResourceType? resourceType)
    {
        if (resourceType == null)
        {
            return false;
        }

        return resourceType switch
        {
            ResourceType.Device => true,
            ResourceType.Channel => true,
            ResourceType.Window => true,
            ResourceType.IntegrationPartner => true,
            ResourceType.SerialChannel => true,
            ResourceType.DynamicGroup => true,
            _ => false
        };
    }

    private static bool IsValidResource(SourceType? resourceType)
    {
        if (resourceType == null)
        {
            return false;
        }

        return resourceType switch
        {
            SourceType.SerialInput => true,
            SourceType.SerialOutput => true,
            _ => false
        };
    }

    /// <summary>
    /// Shows the root for the current mode and hides the spinner once a tree is ready.
    /// </summary>
    private void AssignView()
    {
        SelectedResourceTreeRoot = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;
        HideProgressSpinner();
    }

    /// <summary>
    /// ToDictionary throws on a duplicate id. The exception reaches the catch in ProcessResources
    /// and is logged there.
    /// </summary>
    private async Task CalculateGroupTreeItems(List<ICollectionObject> resourceCollection, IEnumerable<ResourceModel> models, ResourceGroupModel resourceGroupModel)
    {
        var resourceModels = models.ToDictionary(v => v.Id, v => v);
        var groupTree = GetResourceTreeGroupItem(resourceGroupModel, resourceModels, _logger);

        // Old items are disposed before each list is replaced. CreateView runs on every new item
        // before VerifyShowInGroup has the roots materialize them.
        _groupTreeItems?.ForEach(v => v.Dispose());
        _groupTreeItems = GetGroupTreeItems(groupTree);
        // By this point its Items have already been copied into _groupTreeItems.
        groupTree?.Dispose(false);
        _groupTreeItems.ForEach(v => v.CreateView());

        _categoryTreeItems?.ForEach(v => v.Dispose());
        _categoryTreeItems = GetCategoryTreeItems(resourceCollection);
        _categoryTreeItems.ForEach(v => v.CreateView());

        await VerifyShowInGroup();
    }

    private async Task CalculateTreeItems(List<ResourceModel> models, ResourceGroupModel resourceGroupModel, bool considerSpecialGroups)
    {
        // When playback channels are hidden, special-group items are left out of the category
        // tree. The group tree is still built from the group model.
        var resourceCollection = considerSpecialGroups ? _allCollectionObjects : _allCollectionObjects.Where(v => !v.ResourceType.IsSpecialGroupCategory()).ToList();

        await CalculateGroupTreeItems(resourceCollection, models, resourceGroupModel);
        await ConstructCollectionView();
    }

    /// <summary>
    /// Both roots are filtered with the current text on a thread-pool thread, so a later mode
    /// switch needs no rebuild. The view is assigned afterwards.
    /// </summary>
    private async Task ConstructCollectionView()
    {
        await Task.Run(() =>
        {
            _groupTreeRoot.MarkAndApply(_filterText);
            _categoryTreeRoot.MarkAndApply(_filterText);

            AssignView();
        });
    }

    private void ExecuteClearFilterText()
    {
        FilterText = string.Empty;
    }

    /// <summary>
    /// A null argument, such as an indeterminate check box, is ignored. Otherwise the visible
    /// root's items are selected or cleared on the UI thread.
    /// </summary>
    private void ExecuteSelectAllItemsCommand(bool? selectAll)
    {
        if (!selectAll.HasValue)
        {
            return;
        }

        var val = selectAll.Value;
        Application.Current?.Dispatcher?.BeginInvoke(() => SelectedResourceTreeRoot?.SelectItems(val));
    }

    /// <summary>
    /// The parameter is compared with bool.TrueString case-sensitively, so only "True" selects the
    /// category view and any other non-null string selects the group view. Exceptions are swallowed
    /// because an async void method has no caller to receive them.
    /// </summary>
    private async void ExecuteToggleResourceGroup(string val)
    {
        try
        {
            if (val == null)
            {
                return;
            }

            var toggle = bool.TrueString == val;

            
            // A mode change clears the filter through the field, so the FilterText callback does
            // not start a separate filter run; the change is still raised for the binding.
            if (ShowInGroup != toggle)
            {
                _filterText = string.Empty;
                RaisePropertyChanged(nameof(FilterText));
            }

            // The visible root is captured before ShowInGroup changes. Its selection is then
            // copied to the newly visible root, which SelectItems picks from the updated flag.
            var source = _showInGroup ? _categoryTreeRoot : _groupTreeRoot;

            ShowInGroup = toggle;

            await Task.Run(() =>
            {
                _groupTreeRoot.MarkAndApply(_filterText);
                _categoryTreeRoot.MarkAndApply(_filterText);

                AssignView();

                var ids = source.GetSelectedItemList();
                SelectItems(ids);
            });
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Sample passes on at most the latest group model each second. The lock covers only the
    /// synchronous start of the async void ProcessResources, so overlapping runs are serialized by
    /// _processResourcesGate.
    /// </summary>
    private void LoadResources()
    {
        _disposables.Add(_resourceService.ResourceGroupStream.Sample(TimeSpan.FromSeconds(1))
            .Subscribe(v =>
            {
                lock (this)
                {
                    ProcessResources(_resources, v);
                }
            }));
    }

    /// <summary>
    /// Only the visible root is re-filtered, off the UI thread. Refresh runs after the await on the
    /// caller's context, and errors are swallowed.
    /// </summary>
    private async void MarkAndApply()
    {
        try
        {
            var resourceTreeRoot = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;

            await Task.Run(() =>
            {
                resourceTreeRoot.MarkAndApply(_filterText, false);
            });

            resourceTreeRoot.Refresh();
        }
        catch
        {
            // ignored
        }
    }

    private async Task MaterializeViews()
    {
        await _groupTreeRoot.MaterializeViews(_groupTreeItems);
        await _categoryTreeRoot.MaterializeViews(_categoryTreeItems);
    }

    /// <summary>
    /// The semaphore lets one run proceed at a time and is released in finally, even on early
    /// return or error. A null or empty resource list, or a group model without children, leaves
    /// the current trees untouched.
    /// </summary>
    private async void ProcessResources(IReadOnlyList<ResourceModel>? resourceModels, ResourceGroupModel resourceGroupModel)
    {
        await _processResourcesGate.WaitAsync();
        try
        {
            if (resourceModels == null || !resourceModels.Any() || resourceGroupModel?.Children == null || !resourceGroupModel.Children.Any())
            {
                return;
            }

            var resources = resourceModels.Where(k => IsValidResource(k.ResourceType)).ToList();

            var showPlaybackChannels = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;

            _allCollectionObjects?.ForEach(k => k.Dispose());
            // Items are created in parallel into a ConcurrentBag, so _allCollectionObjects has no
            // fixed order. The category tree sorts its own items.
            var vms = new ConcurrentBag<ICollectionObject>();

            Parallel.ForEach(resources, s =>
            {
                var resourceTreeItem = GetResourceTreeItem(s, _logger, _resourceVmFactory);
                resourceTreeItem.SelectedItemCommand = SelectedItemCommand;
                vms.Add(resourceTreeItem);
            });

            _allCollectionObjects = vms.ToList();

            await CalculateTreeItems(resources, resourceGroupModel, showPlaybackChannels);

            // The tree is collapsed first, then set on the UI thread to the user's initial list
            // state, which is false when unset.
            IsExpanded = false;

            if (System.Windows.Application.Current?.Dispatcher != null)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    IsExpanded = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ResourceListInitialState ?? false;
                });
            }
        }
        catch (Exception e)
        {
            _logger.Error("Error processing resources", e);
        }
        finally
        {
            _processResourcesGate.Release();
        }
    }

    /// <summary>
    /// Adds the artificial special groups to both item lists when they are wanted and absent, or
    /// removes them when unwanted and present, and materializes both roots in either case. It
    /// returns true only when it materialized, and false when nothing changed or no items exist
    /// yet.
    /// </summary>
    private async Task<bool> ToggleSpecialGroups(bool considerSpecialGroups)
    {
        if (_allCollectionObjects == null)
        {
            return false;
        }

        if (considerSpecialGroups)
        {
            var specialGroupExists = _groupTreeItems.Any(v =>
                v is ResourceTreeGroupItem { IsArtificialGroup: true });

            if (!specialGroupExists)
            {
                _specialGroups = GetAdditionalResourceGroups(_allCollectionObjects);
                _specialGroups.ForEach(v => v.CreateView());
                _groupTreeItems.AddRange(_specialGroups);
                _categoryTreeItems.AddRange(_specialGroups);
                await MaterializeViews();
                return true;
            }
        }
        else
        {
            var specialGroupExists = _groupTreeItems.Any(v =>
                v is ResourceTreeGroupItem { IsArtificialGroup: true });

            if (specialGroupExists)
            {
                _specialGroups.ForEach(v => v.Dispose(false));
                _groupTreeItems.Remove(_specialGroups);
                _categoryTreeItems.Remove(_specialGroups);
                await MaterializeViews();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ensures both roots are materialized once per rebuild, either inside ToggleSpecialGroups or
    /// here.
    /// </summary>
    private async Task VerifyShowInGroup()
    {
        var considerSpecialGroups = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;

        if (!await ToggleSpecialGroups(considerSpecialGroups))
        {
            await MaterializeViews();
        }
    }

    /// <summary>
    /// Returns the resource for a child group model only when its id is among the valid resources
    /// and its type passes ResourceHelper.IsValidGroupResource. A null result sends the caller down
    /// the subgroup path.
    /// </summary>
    private static readonly Func<ResourceGroupModel, Dictionary<Guid, ResourceModel>, ResourceModel> ValidateResourceGroup = (v, resourceModels) =>
    {
        if (resourceModels.TryGetValue(v.Id, out var resource) && ResourceHelper.IsValidGroupResource(v.Type))
        {
            return resource;
        }

        return null;
    };

    #region Private Member

    private readonly CompositeDisposable _disposables = new();
    private readonly SemaphoreSlim _processResourcesGate = new(1, 1);
    private readonly ResourceTreeRoot _groupTreeRoot = new();
    private readonly ResourceTreeRoot _categoryTreeRoot = new();

    private readonly IResourceService _resourceService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly ISystemLogger _logger;
    private readonly IResourceVmFactory _resourceVmFactory;
    private List<ICollectionObject> _allCollectionObjects;
    private List<ICollectionObject> _groupTreeItems;
    private List<ICollectionObject> _categoryTreeItems;
    private DelegateCommand _clearFilterTextCommand;
    private string _filterText = string.Empty;
    /// <summary>
    /// Nesting depth during the GetResourceTreeGroupItem recursion; it starts at zero.
    /// </summary>
    private int _index;
    private IDisposable _initialStateSubscription;
    private bool _isExpanded;
    private IReadOnlyList<ResourceModel> _resources;
    private DelegateCommand<bool?> _selectAllItemsCommand;
    private ResourceTreeRoot _selectedResourceTreeRoot;
    private bool _showNumericId;
    private List<ICollectionObject> _specialGroups;
    private DelegateCommand<string> _toggleResourceGroupCommand;
    private ICommand _toggleSliderCommand;

    #endregion
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using ResourceService = Dravavik.Common.Services.ResourceService;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;

#pragma warning restore IDE0130 // Namespace does not match folder structure

// ReSharper disable TooManyChainedReferences
// ReSharper disable ExcessiveIndentation
// ReSharper disable NotAccessedField.Local
// ReSharper disable InconsistentNaming

namespace Dravavik.Monitoring.ViewModels;

/// <summary>Dravavik.Monitoring.Module resource list helper class.</summary>
public class MonitoringResourceVm : ModuleVmBase {
	/// <summary>
	///     A closure containing a function that determines whether a given resource group is valid based on the resource
	///     models
	///     in a provided dictionary.
	/// </summary>
	private static readonly Func<ResourceGroupModel, Dictionary<Guid, ResourceModel>, ResourceModel>
		ValidateResourceGroup = (v, lst) => {
			// Yields the resource only when its id is known and the child's type is a valid group
			// resource. A null result makes the caller treat the child as a nested group.
			return lst.TryGetValue(v.Id, out var s) &&
			       ResourceHelper.IsValidGroupResource(v.Type) ? s : null;
		};

	/// <summary>System logger.</summary>
	private readonly ISystemLogger _logger;

	/// <summary>Lets only one resource rebuild run at a time.</summary>
	private readonly System.Threading.SemaphoreSlim _processResourcesGate = new System.Threading.SemaphoreSlim(1, 1);

	/// <summary>Internal lifetime of property resourceService</summary>
	private readonly IResourceService _resourceService;
	private readonly IResourceVmFactory _resourceVmFactory;

	/// <summary>Internal lifetime of property userSettingsService</summary>
	private readonly IUserSettingsService _userSettingsService;

	private readonly ResourceTreeRoot _groupTreeRoot = new ResourceTreeRoot();

	private readonly ResourceTreeRoot _categoryTreeRoot = new ResourceTreeRoot();

	/// <summary>Internal lifetime of property allCollectionObjects</summary>
	private List<ICollectionObject> _allCollectionObjects;

	/// <summary>Internal lifetime of property groupTreeItems</summary>
	private List<ICollectionObject> _groupTreeItems;

	/// <summary>Internal lifetime of property categoryTreeItems</summary>
	private List<ICollectionObject> _categoryTreeItems;
	private string _filterText = string.Empty;

	/// <summary>Internal lifetime of property index</summary>
	private int _index;

	/// <summary>Internal lifetime of property initialStateSubscription</summary>
	private IDisposable _initialStateSubscription;

	/// <summary>Internal lifetime of property IsTreeViewConstructed</summary>
	private bool _isTreeViewConstructed;

	/// <summary>Internal lifetime of property showInGroup</summary>
	private bool _showInGroup;

	/// <summary>Internal lifetime of property showPlaybackChannels</summary>
	private bool _showPlaybackChannels;

	/// <summary>Internal lifetime of property specialGroups</summary>
	private List<ICollectionObject> _specialGroups;

	private DelegateCommand _clearFilterText;

	private bool _isExpanded;

	private bool _isTreeviewExpanded;

	private ResourceTreeRoot _selectedResourceTreeRoot;

	private bool _showNumericId;

	private DelegateCommand<string> _toggleResourceGroup;

	private ICommand _toggleSlider;

	#region Constructor

	public MonitoringResourceVm(IResourceService resourceService, INotificationService notificationService,
		IUserSettingsService userSettingsService, IResourceVmFactory resourceVmFactory) {
		_resourceService = resourceService;
		_notificationService = notificationService;
		_userSettingsService = userSettingsService;
		_resourceVmFactory = resourceVmFactory;
		_logger = _loggerFactory.GetSystemLogger(Dravavik.Common.Modules.MonitoringModule);

		ShowNumericId = _userSettingsService?.UserSettings?.LocalSettings?.IsShowNumericIDsOnMonitors ?? false;
		IsTreeviewExpanded = false;

		LoadResources();

		_ = _authService.LoginStatusStream.Subscribe(v => {
			if (v) {
				ShowProgressSpinner();
				IsExpanded = true;
				// This lambda is async void and nothing awaits it, so every exception has to be
				// caught and logged inside.
				_initialStateSubscription = _userSettingsService?.UserSettingsStream.Subscribe(async void (settings) => {
					try {
						ShowNumericId = settings?.LocalSettings?.IsShowNumericIDsOnMonitors ?? false;
						if (settings?.RemoteSettings?.Bag != null) {
							IsTreeviewExpanded = settings.RemoteSettings.Bag.ResourceListInitialState;
							var showPlaybackChannels = _userSettingsService.UserSettings?.RemoteSettings?.Bag
								?.ShowPlaybackChannels ?? false;
							// Reacts only to a changed value on a built tree. Before the tree is
							// built, ProcessResources reads the setting itself.
							if (_showPlaybackChannels != showPlaybackChannels && _isTreeViewConstructed) {
								if (await ToggleSpecialGroups(showPlaybackChannels))
									MarkAndApply();
							}
						}
					}
					catch (Exception exception) {
						_logger.Error("Error in user settings subscription", exception);
					}
				});
			}
			else {
				DoLogout();
			}
		});
	}

	#endregion

	#region Commands

	/// <summary>Gets clear filter text command.</summary>
	public DelegateCommand ClearFilterTextCommand => _clearFilterText ?? (_clearFilterText =
		new DelegateCommand(ExecuteClearFilterText));

	/// <summary>Gets or sets filter text.</summary>
	public string FilterText {
		get => _filterText;
		set => SetProperty(ref _filterText, value, () => {
			MarkAndApply();
			IsTreeviewExpanded = true;
		});
	}

	/// <summary>Gets or sets the value of isExpanded.</summary>
	public bool IsExpanded {
		get => _isExpanded;
		set => SetProperty(ref _isExpanded, value);
	}

	/// <summary>Gets or sets the value of isTreeviewExpanded.</summary>
	public bool IsTreeviewExpanded {
		get => _isTreeviewExpanded;
		set => SetProperty(ref _isTreeviewExpanded, value);
	}

	/// <summary>Gets or sets selected resource tree items view.</summary>
	public ResourceTreeRoot SelectedResourceTreeRoot {
		get => _selectedResourceTreeRoot;
		set => SetProperty(ref _selectedResourceTreeRoot, value);
	}

	/// <summary>Gets or sets a value indicating whether show in group.</summary>
	public bool ShowInGroup {
		get => _showInGroup;
		set => SetProperty(ref _showInGroup, value);
	}

	/// <summary>Gets or sets a value indicating whether show numeric id.</summary>
	public bool ShowNumericId {
		get => _showNumericId;
		set => SetProperty(ref _showNumericId, value);
	}

	/// <summary>Gets toggle resource group command.</summary>
	public DelegateCommand<string> ToggleResourceGroupCommand => _toggleResourceGroup ?? (_toggleResourceGroup =
		new DelegateCommand<string>(ExecuteToggleResourceGroup));

	/// <summary>Gets toggle slider command.</summary>
	public ICommand ToggleSliderCommand => _toggleSlider ?? (_toggleSlider = new DelegateCommand(() => {
		IsExpanded = !IsExpanded;
	}));

	#endregion

	#region Private Method

	/// <summary>Gets resource tree item.</summary>
	/// <param name="resourceModel">The resource model.</param>
	/// <param name="systemLogger">The system logger.</param>
	/// <param name="resourceVmFactory"></param>
	/// <returns>The resource tree item.</returns>
	private static ICollectionObject GetResourceTreeItem(ResourceModel resourceModel, ISystemLogger systemLogger, IResourceVmFactory resourceVmFactory) {
		ResourceTreeItem treeItem = new ResourceTreeItem(resourceModel, systemLogger, resourceVmFactory);

		return treeItem;
	}

	#endregion

	#region Public Method

	/// <summary>Disposes this instance.</summary>
	public override void Dispose() {
		// DoLogout first empties the lists and posts the view reset, and only then are the two
		// roots disposed.
		DoLogout();
		_groupTreeRoot.Dispose();
		_categoryTreeRoot.Dispose();
		_initialStateSubscription?.Dispose();
		_initialStateSubscription = null;
	}

	/// <summary>Gets resource tree group item.</summary>
	/// <param name="model">The resource->group->model.</param>
	/// <param name="resourceModels">The resource Models.</param>
	/// <param name="logger">The logger.</param>
	/// <returns>The resource tree item.</returns>
	public ResourceTreeGroupItem GetResourceTreeGroupItem(ResourceGroupModel model, Dictionary<Guid,
		ResourceModel> resourceModels, ISystemLogger logger = null) {
		// _index carries the nesting depth through the recursion. level is the depth on entry, the
		// group itself gets level - 1 and its resources get level. Starting from 0, the root group
		// is -1 and its direct resources are 0. A subgroup inside it is 0, and that subgroup's
		// resources are 1.
		var level = _index;
		var children = model?.Children?
			.Where(v => v != null)
			.OrderBy(o => o.Order)
			.ToList();

		// _index is raised only when there are children, so the early return skips both the raise
		// and the matching decrement below.
		if (children is not null && children.Any())
			++_index;
		else
			return null;

		List<ICollectionObject> items = children?.Select(v => {
				var resModel = ValidateResourceGroup.Invoke(v, resourceModels);

				// In the UNGROUPED group these timeline types are not listed as resources. The
				// child is then tried as a group and is dropped unless it has children of its own.
				if (model.Name == "UNGROUPED" &&
				    resModel?.ResourceType is ResourceType.Timelinear or ResourceType.TimelineMultiViewer)
					resModel = null;

				ICollectionObject treeItems;

				if (resModel is not null) {
					treeItems = GetResourceTreeItem(resModel, logger, _resourceVmFactory);
					treeItems.Depth = _index - 1;
				}
				else {
					treeItems = GetResourceTreeGroupItem(v, resourceModels, logger);
				}

				// Filtered-out or empty entries are disposed and dropped. A group left with no
				// items becomes null below, so empty branches vanish all the way up the tree.
				if (treeItems is not null && !treeItems.IsFiltered)
					return treeItems;

				treeItems?.Dispose();

				return null;
			}).Where(v => v != null)
			.ToList();

		// ReSharper disable once MergeConditionalExpression
		var group = new ResourceTreeGroupItem {
			Items = items,
			ResourceGroupModel = model,
			Depth = level - 1,
			Type = model.Name
		};

		group.MapChildren();

		// Restores _index to the caller's depth. The condition mirrors the increment above.
		if (children?.Any() == true)
			--_index;

		return group.Items.Any() ? group : null;
	}

	#endregion

	#region Private Methods

	/// <summary>Gets additional resource groups.</summary>
	/// <param name="allObjects">The all objects.</param>
	/// <returns>The additional resource groups.</returns>
	private static List<ICollectionObject> GetAdditionalResourceGroups(IEnumerable<ICollectionObject> allObjects) {
		// Groups the special-category objects by DisplayCategory. IsArtificialGroup is how
		// ToggleSpecialGroups finds these groups again.
		List<ICollectionObject> displayCategoryGroups = allObjects
			.Where(m => m.ResourceType.IsSpecialGroupCategory())
			.GroupBy(v => v.DisplayCategory)
			.Select(v => {
				var list = new ResourceTreeGroupItem {
					IsArtificialGroup = true, Items = v.ToList(), Type = v.Key
				};

				list.MapChildren();

				return list;
			})
			.ToList<ICollectionObject>();

		return displayCategoryGroups;
	}

	/// <summary>Gets the group tree items.</summary>
	/// <param name="resourceTreeGroupItem">The resource tree group item.</param>
	/// <returns>The group tree items.</returns>
	private static List<ICollectionObject> GetGroupTreeItems(ResourceTreeGroupItem resourceTreeGroupItem) {
		List<ICollectionObject> lst = [];

		resourceTreeGroupItem?.Items?.ForEach(x => {
			// The UNGROUPED group is moved to the front and sorted by name. Other groups keep
			// their order.
			if (x is ResourceTreeGroupItem {
				    Type: "UNGROUPED"
			    } un) {
				lst.Insert(0, un);
				un.SortBy(nameof(ResourceModel.Name));

				return;
			}

			lst.Add(x);
		});

		return lst;
	}

	/// <summary>Gets the display-category tree items.</summary>
	/// <param name="collection">The collection.</param>
	/// <returns>The display-category tree items.</returns>
	private static List<ICollectionObject> GetCategoryTreeItems(IEnumerable<ICollectionObject> collection) {
		// Special-group objects are left out here and reach the category tree only through
		// ToggleSpecialGroups. Selection is cleared on these items, which are shared with
		// _allCollectionObjects.
		List<ICollectionObject> lstObjects = collection
			.Where(x => !string.IsNullOrWhiteSpace(x?.DisplayCategory) &&
			            !x.ResourceType.IsSpecialGroupCategory()).ToList();

		lstObjects.ForEach(v => {
			v.IsSelected = false;
		});

		// Categories use the default string order, and items within a category are ordered by name
		// ignoring case.
		List<ICollectionObject> lstA = lstObjects
			.GroupBy(item => item.DisplayCategory)
			.OrderBy(g => g.Key)
			.Select<IGrouping<string, ICollectionObject>, ICollectionObject>(g => new ResourceTreeGroupItem {
				Type = g.Key,
				Items = g.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList(),
				ResourceModel = null
			})
			.ToList();

		return lstA;
	}

	/// <summary>Assign view.</summary>
	private void AssignView() {
		// ShowInGroup false shows _groupTreeRoot, built from _groupTreeItems (resource groups). True shows
		// _categoryTreeRoot, built from _categoryTreeItems (display categories).
		SelectedResourceTreeRoot = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;

		HideProgressSpinner();
	}

	/// <summary>Calculate group tree items.</summary>
	/// <param name="resourceCollection">The resource collection.</param>
	/// <param name="models">The models.</param>
	/// <param name="resourceGroupModel">The resource group model.</param>
	/// <returns>A Task representing the asynchronous operation.</returns>
	private async Task CalculateGroupTreeItems(List<ICollectionObject> resourceCollection,
		IEnumerable<ResourceModel> models, ResourceGroupModel resourceGroupModel) {
		Dictionary<Guid, ResourceModel> resourceModels = models.ToDictionary(v => v.Id, v => v);
		ResourceTreeGroupItem treeGroupItem =
			GetResourceTreeGroupItem(resourceGroupModel, resourceModels, _logger);

		_groupTreeItems?.ForEach(v => v.Dispose());
		_groupTreeItems = GetGroupTreeItems(treeGroupItem);

		// The root wrapper only collected the top-level items, which now live in _groupTreeItems.
		treeGroupItem?.Dispose(false);

		_groupTreeItems.ForEach(v => v.CreateView());

		_categoryTreeItems?.ForEach(v => v.Dispose());
		_categoryTreeItems = GetCategoryTreeItems(resourceCollection);
		_categoryTreeItems.ForEach(v => v.CreateView());

		await VerifyShowInGroup();

		// Set only after the views exist, so the settings subscription never toggles special
		// groups on a half-built tree.
		_isTreeViewConstructed = true;
	}

	/// <summary>Calculate tree items.</summary>
	/// <param name="models">The models.</param>
	/// <param name="resourceGroupModel">The resource group model.</param>
	/// <param name="considerSpecialGroups">The consider special groups.</param>
	/// <returns>A Task representing the asynchronous operation.</returns>
	private async Task CalculateTreeItems(List<ResourceModel> models, ResourceGroupModel resourceGroupModel,
		bool considerSpecialGroups) {
		if (considerSpecialGroups == false) {
			List<ICollectionObject> lstCat = _allCollectionObjects.Where(v => !v.ResourceType.IsSpecialGroupCategory())
				.ToList<ICollectionObject>();

			await CalculateGroupTreeItems(lstCat, models, resourceGroupModel);
		}
		else {
			await CalculateGroupTreeItems(_allCollectionObjects, models, resourceGroupModel);
		}

		await ConstructCollectionView();
	}

	/// <summary>Construct collection view.</summary>
	/// <returns>A Task representing the asynchronous operation.</returns>
	private async Task ConstructCollectionView() {
		await Task.Run(() => {
			_groupTreeRoot.MarkAndApply(_filterText, true);
			_categoryTreeRoot.MarkAndApply(_filterText, true);
			AssignView();
		});
	}

	/// <summary>Do logout.</summary>
	private void DoLogout() {
		// Posted at Render priority, so it runs only after the synchronous reset below has
		// finished. It detaches both roots and shows an empty one.
		Application.Current?.Dispatcher.BeginInvoke(new System.Action(async () => {
			try {
				(_groupTreeRoot.ItemsView as CollectionView)?.DetachFromSourceCollection();
				(_categoryTreeRoot.ItemsView as CollectionView)?.DetachFromSourceCollection();
				SelectedResourceTreeRoot = new ResourceTreeRoot();
				await SelectedResourceTreeRoot.MaterializeViews([]);
			}
			catch (Exception exception) {
				_logger.Error("Error in DoLogout", exception);
			}
		}), DispatcherPriority.Render);

		// Reset together with the emptied lists. ToggleSpecialGroups sets it again on the next
		// build.
		_showPlaybackChannels = false;
		// The FilterText setter reapplies the filter and expands the tree, so IsTreeviewExpanded
		// must be cleared after it, not before.
		FilterText = string.Empty;
		ShowInGroup = false;
		IsTreeviewExpanded = false;
		_isTreeViewConstructed = false;
		_specialGroups?.ForEach(v => v.Dispose());
		_specialGroups = null;
		_allCollectionObjects?.ForEach(v => v.Dispose());
		_allCollectionObjects = null;

		_ = Task.Run(() => {
			_groupTreeItems?.ForEach(v => v.Dispose());
			_groupTreeItems = null;

			_categoryTreeItems?.ForEach(v => v.Dispose());
			_categoryTreeItems = null;
		});

		// A new settings subscription is created at the next login.
		_initialStateSubscription?.Dispose();
		_initialStateSubscription = null;
	}

	/// <summary>Executes the clear filter text operation.</summary>
	private void ExecuteClearFilterText() {
		FilterText = string.Empty;
	}

	/// <summary>Executes the toggle resource group operation.</summary>
	/// <param name="val">The val.</param>
	private async void ExecuteToggleResourceGroup(string val) {
		try {
			if (val is null)
				return;

			// Exact, case-sensitive match with "True". Any other non-null string selects false.
			var show = bool.TrueString == val;

			// Switching trees clears the filter through the field, which skips the setter's
			// reapply and expand. Both roots are reapplied below.
			if (ShowInGroup != show) {
				_filterText = string.Empty;
				RaisePropertyChanged(nameof(FilterText));
			}

			ShowInGroup = show;

			await Task.Run(() => {
				_groupTreeRoot.MarkAndApply(_filterText, true);
				_categoryTreeRoot.MarkAndApply(_filterText, true);
				AssignView();
			});
		}
		catch (Exception exception) {
			_logger.Error("Error in ExecuteToggleResourceGroup", exception);
		}
	}

	/// <summary>Load resources.</summary>
	private void LoadResources() {
		// CombineLatest emits only after both streams have produced a value. Sample then passes at
		// most the newest pair every 2 seconds, so a burst of updates triggers a single rebuild.
		_ = _resourceService.TreeResourceStream.CombineLatest(_resourceService.ResourceGroupStream,
				(r, rg) => (r, rg)).Sample(TimeSpan.FromSeconds(2))
			.Subscribe(a => {
				lock (this) {
					ProcessResources(a);
				}
			});
	}

	/// <summary>Marks the and apply.</summary>
	private async void MarkAndApply() {
		try {
			// Only the visible root is filtered here. The other root is reapplied when the view is
			// switched in ExecuteToggleResourceGroup.
			var root = !_showInGroup ? _groupTreeRoot : _categoryTreeRoot;

			await Task.Run(() => {
				root.MarkAndApply(_filterText, false);
			});
			root.Refresh();
		}
		catch (Exception exception) {
			_logger.Error("Error in MarkAndApply", exception);
		}
	}
	
	
	private async Task MaterializeViews() {
		await _groupTreeRoot.MaterializeViews(_groupTreeItems);
		await _categoryTreeRoot.MaterializeViews(_categoryTreeItems);
	}

	/// <summary>Process resources.</summary>
	/// <param name="v">The (List<ResourceModel> models, ResourceGroupModel resourceGroupModel) v.</param>
	private async void ProcessResources(
		ValueTuple<List<ResourceModel>, ResourceGroupModel> v) {
		await _processResourcesGate.WaitAsync();
		try {
			IReadOnlyList<ResourceModel> models = _resourceService.ResourceStreamModels;
			ResourceGroupModel rModel = _resourceService.ResourceGroupModel;

			// Without models or top-level groups, the existing tree is kept unchanged.
			if (models is null || !models.Any() || rModel?.Children is null || rModel.Children.Count == 0)
				return;

			List<ResourceModel> resourceModels = models.Where(k =>
					TreeResourceHelper.IsValidResource(k.ResourceType) && k.Visible).ToList<
				ResourceModel>();
			var showPlaybackChannels = _userSettingsService.UserSettings?.RemoteSettings?.Bag
				?.ShowPlaybackChannels ?? false;

			// The previous items are disposed before the new set replaces them.
			_allCollectionObjects?.ForEach(k => k.Dispose());

			var vms = new ConcurrentBag<ICollectionObject>();

			// Built in parallel, so _allCollectionObjects does not keep the order of
			// resourceModels. The category view sorts its own items.
			Parallel.ForEach(resourceModels, s => {
				ICollectionObject treeItem = GetResourceTreeItem(s, _logger, _resourceVmFactory);
				vms.Add(treeItem);
			});

			_allCollectionObjects = vms.ToList();
			await CalculateTreeItems(resourceModels, rModel, showPlaybackChannels);
			// Cleared first so that a saved state of true always raises a change once the rebuild
			// is done.
			IsTreeviewExpanded = false;

			if (Application.Current?.Dispatcher is not null)
				await Application.Current.Dispatcher.InvokeAsync(() => {
					IsTreeviewExpanded = _userSettingsService.UserSettings?.RemoteSettings?.Bag
						?.ResourceListInitialState ?? false;
				});
		}
		catch (Exception exception) {
			_logger.Error("Error in ProcessResources", exception);
		}
		finally {
			_processResourcesGate.Release();
		}
	}

	/// <summary>Toggle special groups.</summary>
	/// <param name="considerSpecialGroups">The consider special groups.</param>
	/// <returns>A Task representing the asynchronous operation.</returns>
	private async Task<bool> ToggleSpecialGroups(bool considerSpecialGroups) {
		// Returns false when no items have been built yet, either before the first load or after
		// logout. True means the views were already rematerialized; false leaves that to the
		// caller.
		if (_allCollectionObjects is null)
			return false;

		_showPlaybackChannels = considerSpecialGroups;

		if (considerSpecialGroups) {
			// An artificial group in _groupTreeItems marks that the special groups are attached. This
			// keeps them from being added twice or removed when absent. The same group objects go
			// into both collections.
			if (!_groupTreeItems.Any(v => v is ResourceTreeGroupItem {
				    IsArtificialGroup: true
			    })) {
				_specialGroups = GetAdditionalResourceGroups(_allCollectionObjects);

				_specialGroups.ForEach(v => v.CreateView());

				_groupTreeItems.AddRange(_specialGroups);
				_categoryTreeItems.AddRange(_specialGroups);

				await MaterializeViews();

				return true;
			}
		}
		else {
			if (_groupTreeItems.Any(v => v is ResourceTreeGroupItem {
				    IsArtificialGroup: true
			    })) {
				_specialGroups.ForEach(v => v.Dispose(false));
				DynamicData.ListEx.Remove(_groupTreeItems, _specialGroups);
				DynamicData.ListEx.Remove(_categoryTreeItems, _specialGroups);

				await MaterializeViews();

				return true;
			}
		}

		return false;
	}

	/// <summary>Verify show in group.</summary>
	/// <returns>A Task representing the asynchronous operation.</returns>
	private async Task VerifyShowInGroup() {
		var showPlaybackChannels = _userSettingsService.UserSettings?.RemoteSettings?.Bag
			?.ShowPlaybackChannels ?? false;

		// ToggleSpecialGroups materializes only when it changed something; otherwise the
		// materializing is done here.
		if (!await ToggleSpecialGroups(showPlaybackChannels))
			await MaterializeViews();
	}

	#endregion
}

/*
 * Builds the resource tree for the configuration UI from the resource service's resource and group
 * streams. LoadResources combines both streams and samples them every 500 ms, and each sample runs
 * ProcessResources under a one-slot semaphore. That run filters visible resources by tree type,
 * wraps them as tree items, groups them into categories, adds extra special groups when the
 * ShowPlaybackChannels setting is on and materializes the views. The filter and selected root are
 * then applied on a worker thread. SkipTreeReload suppresses one reload, and Dispose ends the
 * subscription and releases the special groups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    public class ResourceTreeGroupVm : LocaleVm
    {
        public ResourceTreeGroupVm(IResourceService resourceService, IResourceVmFactory resourceVmFactory, IUserSettingsService userSettingsService, ILoggerFactory loggerFactory)
        {
            _resourceService = resourceService;
            _resourceVmFactory = resourceVmFactory;
            _userSettingsService = userSettingsService;
            _disposables = new CompositeDisposable();
            _logger = loggerFactory.GetSystemLogger(Dravavik.Common.Modules.ConfigModule);
            _resourceTreeRoot = new ResourceTreeRoot();
            _filterText = string.Empty;
        }

        private readonly IResourceService _resourceService;
        private readonly IResourceVmFactory _resourceVmFactory;
        private readonly IUserSettingsService _userSettingsService;

        private readonly CompositeDisposable _disposables;
        private readonly SemaphoreSlim _processLock = new SemaphoreSlim(1, 1);
        private List<ICollectionObject> _specialGroups;
        private List<ICollectionObject> _allCollectionObjects;
        private List<ICollectionObject> _collection;
        private readonly ISystemLogger _logger;
        private string _filterText;
        private ResourceTreeRoot _resourceTreeRoot;
        private int _index;
        private DelegateCommand _clearFilterTextCommand;
        private ResourceTreeRoot _selectedResourceTreeRoot;
        private bool _isExpanded;
        /// <summary>
        /// IsValidResource reads this on every processing run, so a change takes effect at the next
        /// sampled emission.
        /// </summary>
        public void SetResourceTreeType(ResourceTreeType treeType)
        {
            _resourceTreeType = treeType;
        }

        private ResourceTreeType _resourceTreeType;

        /// <summary>
        /// Disposing the subscriptions first stops further processing runs from being scheduled;
        /// the special groups are disposed separately because they are not held in _disposables.
        /// </summary>
        public override void Dispose()
        {
            _disposables?.Dispose();
            _specialGroups?.ForEach(v => v.Dispose());
            _specialGroups = null;
            base.Dispose();
        }

        /// <summary>
        /// CombineLatest emits only after both streams have produced a value, then on every change
        /// of either; Sample passes on at most the latest pair every 500 ms, so a burst of updates
        /// causes one rebuild.
        /// </summary>
        public void LoadResources()
        {
            _disposables.Add(Observable
                .CombineLatest(_resourceService.ResourceStream, _resourceService.ResourceGroupStream, (r, rg) => (r, rg))
                .Sample(TimeSpan.FromMilliseconds(500))
                .Subscribe(ProcessResources));
        }

        /// <summary>
        /// Because this is async void and nothing awaits it, exceptions are caught and logged here
        /// and the semaphore is released in finally; the lock keeps overlapping samples from
        /// rebuilding the tree concurrently.
        /// </summary>
        private async void ProcessResources((List<ResourceModel> r, ResourceGroupModel rg) v)
        {
            await _processLock.WaitAsync();
            try
            {
                // A set SkipTreeReload consumes exactly one run and is then reset.
                if (_skipTreeReload)
                {
                    _skipTreeReload = false;
                    return;
                }

                // The emitted tuple is not used; current models are read from the service instead,
                // and an empty resource list or a group without children leaves the existing tree
                // untouched.
                var resourceModels = _resourceService.ResourceStreamModels;
                var resourceGroupModel = _resourceService.ResourceGroupModel;
                if (resourceModels == null || !resourceModels.Any() ||
                    resourceGroupModel?.Children == null ||
                    !resourceGroupModel.Children.Any())
                {
                    return;
                }

                var resItems = resourceModels
                    .Where(k => k.Visible && IsValidResource(k.ResourceType, _resourceTreeType)).ToList();
                var considerSpecialGroups = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;

                var vms = new ConcurrentBag<ICollectionObject>();

                // Items are created in parallel into a ConcurrentBag, so their order in
                // _allCollectionObjects need not match resourceModels.
                Parallel.ForEach(resItems, s =>
                    {
                        var item = GetResourceTreeItem(s, _logger, _resourceVmFactory);
                        vms.Add(item);
                    });

                // The previous items are disposed only after the new ones exist.
                _allCollectionObjects?.ForEach(k => k.Dispose());
                _allCollectionObjects = vms.ToList();

                await CalculateTreeItems(considerSpecialGroups);

                // Resetting to false before applying the configured value makes setting true raise
                // a change even when it was already true.
                IsExpanded = false;
                if (Application.Current?.Dispatcher != null)
                {
                    await Application.Current.Dispatcher.InvokeAsync((System.Action) delegate
                    {
                        IsExpanded = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ResourceListInitialState ??
                                     false;
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in ResourceTreeGroupVm", ex);
            }
            finally
            {
                _processLock.Release();
            }
        }


        /// <summary>
        /// A null type is rejected; the Map tree accepts eleven types, including map containers,
        /// links and custom objects, while any other tree type accepts only cameras, map and view
        /// folders, microphones, monitors and REST browsers.
        /// </summary>
        private static bool IsValidResource(ResourceType? resourceType, ResourceTreeType resourceTreeType)
        {
            if (resourceType == null)
                return false;

            if (resourceTreeType == ResourceTreeType.Map)
            {
                return resourceType switch
                {
                    ResourceType.Camera => true,
                    ResourceType.MapContainer => true,
                    ResourceType.MapFolder => true,
                    ResourceType.ViewFolder => true,
                    ResourceType.WorkspaceObject => true,
                    ResourceType.BrotherMap => true,
                    ResourceType.Link => true,
                    ResourceType.RestBrowser => true,
                    ResourceType.ResourceGroup => true,
                    ResourceType.TextOverlayMap => true,
                    ResourceType.CustomObject => true,
                    _ => false,
                };
            }

            return resourceType switch
            {
                ResourceType.Camera => true,
                ResourceType.MapFolder => true,
                ResourceType.ViewFolder => true,
                ResourceType.Microphone => true,
                ResourceType.Monitor => true,
                ResourceType.RestBrowser => true,
                _ => false,
            };
        }

        public static ICollectionObject GetResourceTreeItem(ResourceModel resourceModel, ISystemLogger systemLogger,
            IResourceVmFactory resourceVmFactory)
        {
            return new ResourceTreeItem(resourceModel, systemLogger, resourceVmFactory);
        }

        /// <summary>
        /// The old category items are disposed and replaced, and every new item builds its view
        /// before VerifyShowInGroup handles special groups and materialization.
        /// </summary>
        private async Task CalculateGroupTreeItems(List<ICollectionObject> resourceCollection)
        {
            _collection?.ForEach(k => k.Dispose());
            _collection = ResourceTreeHelper.GetCategoryTreeItems(resourceCollection, true);
            _collection.ForEach(k => k.CreateView());
            await VerifyShowInGroup();
        }

        /// <summary>
        /// Without special groups, items whose type is a special-group category are dropped before
        /// grouping, so they appear nowhere in the tree.
        /// </summary>
        private async Task CalculateTreeItems(bool considerSpecialGroups)
        {
            var resourceCollection = considerSpecialGroups
                ? _allCollectionObjects
                : _allCollectionObjects.Where(
                    v => !ResourceHelper.IsSpecialGroupCategory(v.ResourceType)).ToList();
            await CalculateGroupTreeItems(resourceCollection);
            await ConstructCollectionView();
        }

        /// <summary>
        /// ToggleSpecialGroups returns true only after it has materialized the views itself, so
        /// views are materialized exactly once either way.
        /// </summary>
        private async Task VerifyShowInGroup()
        {
            var showPlaybackChannel = _userSettingsService.UserSettings?.RemoteSettings?.Bag?.ShowPlaybackChannels ??
                                      false;
            
            if (!await ToggleSpecialGroups(showPlaybackChannel))
                await MaterializeViews();
        }

        /// <summary>
        /// Adds special groups built from all items when enabled and no artificial group is present
        /// yet, or disposes and removes them when disabled and one is present; otherwise, including
        /// when no items are loaded, it changes nothing and returns false.
        /// </summary>
        private async Task<bool> ToggleSpecialGroups(bool considerSpecialGroups)
        {
            if(_allCollectionObjects == null)
                return false;
            
            if (considerSpecialGroups)
            {
                if (!_collection.Any(v => v is ResourceTreeGroupItem { IsArtificialGroup: true }))
                {
                    _specialGroups = ResourceTreeHelper.GetAdditionalResourceGroups(_allCollectionObjects);
                    _specialGroups.ForEach(k => k.CreateView());
                    _collection.AddRange(_specialGroups);
                    await MaterializeViews();
                    return true;
                }
            }
            else
            {
                if (_collection.Any(v => v is ResourceTreeGroupItem { IsArtificialGroup: true }))
                {
                    _specialGroups.ForEach(v => v.Dispose(false));
                    _collection.Remove(_specialGroups);
                    await MaterializeViews();
                    return true;
                }
            }

            return false;
        }

        private async Task MaterializeViews()
        {
            await _resourceTreeRoot.MaterializeViews(_collection);
        }

        /// <summary>
        /// Filtering and assigning the root run on a thread-pool task; AssignView then publishes
        /// the root as SelectedResourceTreeRoot and hides the progress spinner.
        /// </summary>
        private async Task ConstructCollectionView()
        {
            await  Task.Run(() =>
            {
                MarkAndApply();
                AssignView();
            });
        }

        private void MarkAndApply()
        {
            _resourceTreeRoot?.MarkAndApply(_filterText);
        }

        private void AssignView()
        {
            SelectedResourceTreeRoot = _resourceTreeRoot;
            HideProgressSpinner();
        }


        #region Getter/Setter
        public DelegateCommand ClearFilterTextCommand => _clearFilterTextCommand ??=
            new DelegateCommand(() => FilterText = string.Empty);

        public ResourceTreeRoot SelectedResourceTreeRoot
        {
            get => _selectedResourceTreeRoot;
            set => SetProperty(ref _selectedResourceTreeRoot, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        /// <summary>
        /// SetProperty receives MarkAndApply, so changed text re-marks the tree with the new
        /// filter.
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value, MarkAndApply);
        }

        public bool SkipTreeReload
        {
            get => _skipTreeReload;
            set => SetProperty(ref _skipTreeReload, value);
        }

        private bool _skipTreeReload;
        #endregion
    }
}

/*
 * Builds a grouped resource tree from the resource service's stream. Each user-settings emission
 * updates whether removed channels are shown and resubscribes to the resource stream, sampled
 * every two seconds. Each sample is filtered and compared with the previous filtered set; when it
 * differs, per-category group items are rebuilt, their views materialized, and the shared root
 * swapped in on the UI dispatcher. Selection is then restored by Id or falls to the first item of
 * the first group. DoLogout tears the tree down and clears the cached filtered set so the next
 * feed rebuilds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using Prism.Commands;

using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Unity;

namespace Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy
{
    public class ResourceTreeVm : LocaleVm
    {
        #region Private/Protected Members

        /// <summary>
        /// Subscription to the user settings stream; released in Dispose.
        /// </summary>
        private readonly IDisposable _disposable;
        private readonly ISystemLogger _logger;
        private readonly IResourceService _resourceService;
        private readonly IResourceVmFactory _resourceVmFactory;
        /// <summary>
        /// Single root instance rebuilt in place by MaterializeViews and then assigned to
        /// SelectedResourceTreeRoot, so every rebuild reuses the same object.
        /// </summary>
        private readonly ResourceTreeRoot _resourceTreeRoot = new();

        /// <summary>
        /// Sorted group items of the current tree; disposed and replaced on each rebuild.
        /// </summary>
        private List<ICollectionObject> _collection;
        /// <summary>
        /// Token source for the latest rebuild; cancelling it drops a root swap still queued on the
        /// dispatcher.
        /// </summary>
        private CancellationTokenSource _cts;
        private IDisposable _resourceStreamSubscription;
        private string _filterText = string.Empty;
        /// <summary>
        /// Last filtered resource list, compared against each new sample to skip rebuilds when
        /// nothing relevant changed.
        /// </summary>
        private List<ResourceModel> _filteredResources = [];
        /// <summary>
        /// Flat list of leaf items that the groups in _collection are built from.
        /// </summary>
        private List<ICollectionObject> _resourceList;

        #endregion

        #region Constructor definition

        public ResourceTreeVm(IResourceService resourceService, [Dependency("ConfigResourceVmFactory")] IResourceVmFactory resourceVmFactory, 
            IUserSettingsService userSettingsService)
        {
            _resourceService = resourceService;
            _resourceVmFactory = resourceVmFactory;
            _logger = _loggerFactory.GetSystemLogger(LoggerCategory.ConfigLogger);
            // Each settings emission disposes the previous resource subscription before
            // LoadResources opens a new one, so only one sampled subscription stays live. A null
            // settings object, remote settings or bag gives false.
            _disposable = userSettingsService.UserSettingsStream
                .Subscribe(v =>
                {
                    IsShowRemovedChannels = v?.RemoteSettings?.Bag?.ShowPlaybackChannels ?? false;
                    _resourceStreamSubscription?.Dispose();
                    LoadResources();
                });
        }

        #endregion

        #region Public Properties

        public DelegateCommand ClearFilterTextCommand => field ??= new DelegateCommand(
                () =>
                {
                    FilterText = string.Empty;
                });

        public string FilterText
        {
            get => _filterText;
            set
            {
                // The callback queues re-marking of the current root with the new text and expands
                // the tree; nothing runs when there is no application or dispatcher.
                SetProperty(ref _filterText, value, () =>
                {
                    Application.Current
                                ?.Dispatcher
                                ?.InvokeAsync(() =>
                                {
                                    SelectedResourceTreeRoot.MarkAndApply(_filterText, true);
                                    IsExpanded = true;
                                });
                });
            }
        }

        public bool IsExpanded
        {
            get;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Read by FilterResources to decide whether removed audio and video channels are kept;
        /// only the settings stream sets it.
        /// </summary>
        public bool IsShowRemovedChannels { get; set; } = false;

        public DelegateCommand<ResourceTreeItem> SelectedItemCommand { get; set; } = null;

        public ResourceTreeRoot SelectedResourceTreeRoot
        {
            get;
            set => SetProperty(ref field, value);
        } = new();

        #endregion

        #region Public Methods

        public void Cleanup() => DoLogout();

        /// <summary>
        /// Releases the settings subscription, the resource subscription and the token source
        /// before the base teardown.
        /// </summary>
        public override void Dispose()
        {
            _disposable?.Dispose();
            _resourceStreamSubscription?.Dispose();
            _cts?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Groups items by DisplayCategory in key order, one group per category holding only its
        /// ResourceTreeItem members sorted by Name; each group copies the current IsExpanded.
        /// Example: items in categories B, A, B give group A with one item, then group B with two.
        /// Null input returns null.
        /// </summary>
        public List<ICollectionObject> GetResourceTreeGroupItems(List<ICollectionObject> list)
        {
            if (list is null)
            {
                return null;
            }

            return list.GroupBy(v => v.DisplayCategory)
                    .OrderBy(o => o.Key)
                    .Select(v => new ResourceTreeGroupItem
                    {
                        Type = v.Key.ToString(),
                        Items = v.Where(k => k is ResourceTreeItem).OrderBy(k => k.Name).ToList(),
                        IsExpanded = IsExpanded,
                        AllowDrag = true,
                        IsAffectedByVisibility = false
                    })
                    .ToList<ICollectionObject>();
        }

        internal void Load() => IsExpanded = true;

        #endregion

        #region Non-Public Methods

        private async Task ConstructCollectionView(List<ICollectionObject> collectionObjects,
                    CancellationToken ctsToken)
        {
            // The root swap waits until materialization of the new items has finished.
            await _resourceTreeRoot.MaterializeViews(collectionObjects, ctsToken);

            Application.Current
                        ?.Dispatcher
                        ?.InvokeAsync(() =>
                        {
                            // A newer rebuild cancels this token, so a stale queued swap is
                            // dropped instead of replacing the newer tree.
                            if (ctsToken.IsCancellationRequested)
                            {
                                return;
                            }
                            SelectedResourceTreeRoot = _resourceTreeRoot;
                            // Re-applies the current filter text to the freshly built views.
                            SelectedResourceTreeRoot.MarkAndApply(_filterText, true);
                            IsExpanded = true;
                        });
        }

        /// <summary>
        /// UI teardown is queued at Render priority, while the filter and expansion reset at once.
        /// Clearing _filteredResources means the next non-empty feed emission cannot match it, so the tree is
        /// rebuilt.
        /// </summary>
        private void DoLogout()
        {
            Application.Current
                        ?.Dispatcher
                        ?.BeginInvoke(() =>
                        {
                            // Only a CollectionView is detached from its source; any other view
                            // goes straight to being emptied and reset.
                            if (_resourceTreeRoot.ItemsView is CollectionView viewOnExpandableCollection)
                            {
                                viewOnExpandableCollection.DetachFromSourceCollection();
                            }
                            SelectedResourceTreeRoot.MaterializeViews([]);
                            SelectedResourceTreeRoot.Reset();
                        }, DispatcherPriority.Render);
            FilterText = string.Empty;
            IsExpanded = false;

            // Leaf items are disposed at once, while group disposal runs on a thread-pool task
            // that is not awaited.
            _resourceList?.ForEach(v => v.Dispose());

            _resourceList = null;
            _ = Task.Run(() =>
            {
                _collection?.ForEach(v => v.Dispose());
                _collection = null;
            });

            _filteredResources.Clear();
        }

        /// <summary>
        /// Removed audio and video channels pass only when IsShowRemovedChannels is set; the eleven
        /// listed types always pass; every other type, including SpeakerChannel and
        /// RemovedSpeakerChannel, is dropped.
        /// </summary>
        private bool FilterResources(ResourceModel res) => res.ResourceType switch
        {
            ResourceType.RemovedAudioChannel or ResourceType.RemovedVideoChannel => IsShowRemovedChannels,

            ResourceType.AudioSource or
            ResourceType.DigitalInput or
            ResourceType.LPRSensorResource or
            ResourceType.RelayOutput or
            ResourceType.Tour or
            ResourceType.Url or
            ResourceType.VideoSource or
            ResourceType.View or
            ResourceType.Map or
            ResourceType.VAXDoorResource or
            ResourceType.VAXActionPlanResource => true,

            _ => false
        };

        /// <summary>
        /// Maps each type to its category resource key, falling back to the enum name. The speaker
        /// entries are never reached from ProcessResources because FilterResources drops those
        /// types first.
        /// </summary>
        private string GetDisplayName(ResourceModel resourceModel) => resourceModel.ResourceType switch
        {
            ResourceType.RemovedAudioChannel or ResourceType.RemovedSpeakerChannel or
            ResourceType.RemovedVideoChannel => ResourceKeys.Removed_Channels,

            ResourceType.AudioSource => ResourceKeys.Audio_Channels,

            ResourceType.SpeakerChannel => ResourceKeys.Speaker_Channels,

            ResourceType.RelayOutput => ResourceKeys.RelayOutput,

            ResourceType.DigitalInput => ResourceKeys.DigitalInput,

            ResourceType.Tour => ResourceKeys.Tour,

            ResourceType.Url => ResourceKeys.Web_Pages,

            ResourceType.VideoSource => ResourceKeys.Video_Channels,

            ResourceType.View => ResourceKeys.View,

            ResourceType.Map => ResourceKeys.Map,

            ResourceType.LPRSensorResource => ResourceKeys.LPRSensorResource,

            ResourceType.VAXDoorResource => ResourceKeys.VaxDoorResource,

            ResourceType.VAXActionPlanResource => ResourceKeys.VaxActionPlan,

            _ => resourceModel.ResourceType.ToString()
        };

        private static ResourceTreeItem GetResourceTreeItem(ResourceModel s, string displayName,
            IResourceVmFactory resourceVmFactory) => new(s, resourceVmFactory: resourceVmFactory)
                                                    {
                                                        DisplayCategory = displayName,
                                                    };

        /// <summary>
        /// Sample forwards only the latest list in each two-second window, so bursts collapse into
        /// one rebuild. The lock covers ProcessResources only while it runs synchronously, which
        /// ends at its first incomplete await.
        /// </summary>
        private void LoadResources() => _resourceStreamSubscription = _resourceService.ResourceStream
                .Sample(TimeSpan.FromSeconds(2))
                .Subscribe(a =>
                {
                    lock (this)
                    {
                        ProcessResources(a);
                    }
                });

        private async void ProcessResources(List<ResourceModel> r)
        {
            try
            {
                var filtered = r.Where(FilterResources).ToList();

                // Skips when counts match and every previous resource has a match with equal Id
                // and Visible. Example: previous {1 visible, 2 hidden} and new {2 hidden, 1
                // visible} is skipped; if 2 turns visible, the tree is rebuilt.
                if (_filteredResources.Count == filtered.Count &&
                    !_filteredResources.Any(r1 => !filtered.Any(r2 => r2.Id == r1.Id && r2.Visible == r1.Visible)))
                {
                    return;
                }

                // The selected leaf is remembered before the old tree is disposed so it can be
                // reselected by Id afterwards.
                var existingSelected = _collection?.Where(k => k is ResourceTreeGroupItem)
                                                .SelectMany(g => g.Items)
                                                .FirstOrDefault(o => o.IsSelected);

                // When the filtered list is empty, _filteredResources is still updated but the current tree is
                // left untouched.
                _filteredResources = filtered;
                if (filtered.Any())
                {
                    // Items are built in parallel into a ConcurrentBag, so their order is
                    // arbitrary until grouping sorts them. Hidden or null resources and blank
                    // display names yield no item.
                    ConcurrentBag<ICollectionObject> vms = [];
                    Parallel.ForEach(filtered, s =>
                    {
                        if (s?.Visible ?? false)
                        {
                            var displayName = GetDisplayName(s);
                            if (!string.IsNullOrWhiteSpace(displayName))
                            {
                                var vm = GetResourceTreeItem(s, displayName, _resourceVmFactory);
                                vm.SelectedItemCommand = SelectedItemCommand;
                                vms.Add(vm);
                            }
                        }
                    });
                    // Previous leaf items and groups are disposed before their replacements are
                    // stored.
                    _resourceList?.ForEach(k => k.Dispose());
                    _resourceList = [.. vms];
                    _collection?.ForEach(k => k.Dispose());
                    // The groups are sorted again by Name after the key order from
                    // GetResourceTreeGroupItems.
                    _collection = GetResourceTreeGroupItems(_resourceList)
                                    .OrderBy(k => k.Name)
                                    .ToList();

                    _collection.ForEach(k => k.CreateView());

                    // Any earlier rebuild's swap is cancelled and its token source disposed before
                    // a fresh one is created for this rebuild.
                    if (_cts?.Token.CanBeCanceled == true)
                    {
                        _cts.Cancel();
                        _cts.Dispose();
                    }

                    _cts = new CancellationTokenSource();
                    await ConstructCollectionView(_collection, _cts.Token);

                    // Restores selection by the remembered Id. When nothing was selected or that
                    // Id is gone, the first item of the first group is selected instead.
                    var selected = _collection?.Where(k => k is ResourceTreeGroupItem)
                                            .SelectMany(c => c.Items)
                                            .FirstOrDefault(o => o.Id == existingSelected?.Id);
                    if (selected is not null)
                    {
                        selected.IsSelected = true;
                    }
                    else
                    {
                        var item = _collection
                                    ?.FirstOrDefault(k => k is ResourceTreeGroupItem)
                                    ?.Items
                                    ?.FirstOrDefault();
                        if (item is ResourceTreeItem resourceItem)
                        {
                            resourceItem.IsSelected = true;
                        }
                    }

                    // Leaf items whose IsVisible is false are disposed after selection is applied,
                    // though they stay in _resourceList and their groups.
                    _resourceList.Where(i => !i.IsVisible).ToList().ForEach(v => v.Dispose());
                }
            }
            catch (Exception e)
            {
                // An async void method has no caller to observe exceptions, so they are logged
                // here rather than propagated.
                _logger.Error($"Error in ProcessResources", e);
            }
        }

        #endregion
    }
}

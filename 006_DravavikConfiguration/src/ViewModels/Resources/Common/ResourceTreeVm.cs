using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Prism.Commands;
using ReactiveUI;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Resources.Common
{
    /// <summary>
    /// The resource tree of a resource section (video channels, audio channels ...): the resources of
    /// the types LoadResources names, hidden ones included, one group per category, kept up to date
    /// from the resource stream. Selecting a resource runs SelectedItemCommand with it; the selection
    /// is carried across rebuilds by Id, else the first resource is selected.
    /// </summary>
    public class ResourceTreeVm : LocaleVm
    {
        private readonly IResourceService _resourceService;
        private IDisposable _subscription;
        private List<ResourceTreeItem> _items = [];
        private List<ICollectionObject> _groups = [];
        private string _filterText = string.Empty;
        private bool _isExpanded;

        public ResourceTreeVm(IResourceService resourceService)
        {
            _resourceService = resourceService;
        }

        /// <summary>
        /// Handed to every item; assign it before LoadResources.
        /// </summary>
        public DelegateCommand<ResourceTreeItem> SelectedItemCommand { get; set; }

        public ResourceTreeRoot SelectedResourceTreeRoot { get; } = new();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value, () =>
            {
                SelectedResourceTreeRoot.MarkAndApply(_filterText, true);
                IsExpanded = true;
            });
        }

        public DelegateCommand ClearFilterTextCommand => field ??= new DelegateCommand(() => FilterText = string.Empty);

        /// <summary>
        /// Lists the resources of <paramref name="resourceTypes"/> from now on.
        /// </summary>
        public void LoadResources(IEnumerable<ResourceType> resourceTypes)
        {
            var types = resourceTypes.ToList();
            _subscription?.Dispose();
            _subscription = _resourceService.ResourceStream
                .Where(v => v != null)
                .Select(v => v.Where(r => r != null && types.Contains(r.ResourceType)).ToList())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(Build);
        }

        public ResourceTreeItem GetResourceTreeItem(Guid id) => _items.FirstOrDefault(v => v.Id == id);

        public void ClearSelection() => SelectedResourceTreeRoot.SelectItems(false);

        /// <summary>
        /// Rebuilds the tree only when a resource came, went, or changed its name.
        /// </summary>
        private void Build(List<ResourceModel> resources)
        {
            if (resources.Count == _items.Count
                && resources.All(r => _items.Any(i => i.Id == r.Id && i.Name == r.Name)))
            {
                return;
            }

            var selectedId = _items.FirstOrDefault(v => v.IsSelected)?.Id;
            var oldGroups = _groups;

            _items = resources.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
                              .Select(v => new ResourceTreeItem(v) { SelectedItemCommand = SelectedItemCommand, IsAffectedByVisibility = false })
                              .ToList();
            _groups = _items.GroupBy(v => v.DisplayCategory)
                            .Select(g =>
                            {
                                var group = new ResourceTreeGroupItem
                                {
                                    Type = g.Key,
                                    Items = g.ToList<ICollectionObject>(),
                                    IsExpanded = true,
                                    IsAffectedByVisibility = false
                                };
                                group.MapChildren();
                                return group;
                            })
                            .ToList<ICollectionObject>();

            SelectedResourceTreeRoot.MaterializeViews(_groups);
            SelectedResourceTreeRoot.MarkAndApply(_filterText, true);
            oldGroups.ForEach(v => v.Dispose());

            var selected = GetResourceTreeItem(selectedId ?? Guid.Empty) ?? _items.FirstOrDefault();
            if (selected != null)
            {
                selected.IsSelected = true;
            }
        }

        public override void Dispose()
        {
            _subscription?.Dispose();
            _groups.ForEach(v => v.Dispose());
            _groups = [];
            _items = [];
            base.Dispose();
        }
    }
}

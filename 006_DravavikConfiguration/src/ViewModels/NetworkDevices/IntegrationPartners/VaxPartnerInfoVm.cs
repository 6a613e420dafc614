/*
 * Shows an access control partner's resources as a selectable tree, either as four groups by
 * source type or as one flat node. LoadVaxResource keeps the list it is given, builds the tree
 * from it and listens to each item, so any item's IsSelected change runs SelectionChangeCommand.
 * ToggleResourceGroupCommand rebuilds the tree from that kept list. Selection cascades downward:
 * the tree's IsSelected sets each node's, and each node's sets its items'. The GetVaxResources
 * overloads read items back out of whichever tree is current.
 */
using Prism.Mvvm;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Input;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners
{
    public class VaxTreeVm : LocaleVm
    {
        private string _name;
        private ResourceType _resourceType;
        private bool _isSelected;
        private bool _isExpanded;
        private List<ResourceItem> _resourceList;
        private ICommand _toggleResourceGroupCommand;
        public ICommand SelectAllItemsCommand;
        private bool _showInGroup;
        private ObservableCollection<VaxTreeItem> _vaxResourceTree;

        /// <summary>
        /// Name, ResourceType and IsExpanded only store their values and raise no change
        /// notification.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public ResourceType ResourceType
        {
            get => _resourceType;
            set => _resourceType = value;
        }

        /// <summary>
        /// Needs VaxResourceTree to be built, as LoadVaxResource does; the new value is stored and
        /// announced before the cascade to the nodes runs.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty ( ref _isSelected, value );
                VaxResourceTree.ToList ().ForEach ( delegate ( VaxTreeItem item )
                {
                    item.IsSelected = value;
                } );
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => _isExpanded = value;
        }

        public ObservableCollection<VaxTreeItem> VaxResourceTree
        {
            get => _vaxResourceTree;
            set => SetProperty ( ref _vaxResourceTree, value );
        }

        public ICommand ToggleResourceGroupCommand => _toggleResourceGroupCommand ?? ( _toggleResourceGroupCommand = new Prism.Commands.DelegateCommand<string> ( ExecuteResourceLoad ) );

        /// <summary>
        /// Only the exact, case-sensitive text True turns grouping on. The kept list is reused, so
        /// a list must have been loaded first.
        /// </summary>
        private void ExecuteResourceLoad ( string showInGroup )
        {
            ShowInGroup = showInGroup == "True";
            LoadVaxResource ( _resourceList );
        }

        /// <summary>
        /// Gathers the items of every node into a new collection; in the grouped view, items whose
        /// source type matches none of the four groups are left out.
        /// </summary>
        internal ObservableCollection<ResourceItem> GetVaxResources ()
        {
            ObservableCollection<ResourceItem> resources = new ObservableCollection<ResourceItem> ();
            VaxResourceTree.ToList ().ForEach ( delegate ( VaxTreeItem v )
            {
                resources.AddRange ( v.Items.ToList () );
            } );
            return resources;
        }

        internal List<ResourceItem> GetVaxResources ( SourceType sourceType )
        {
            if ( VaxResourceTree != null )
            {
                // Every node is searched, so the grouped and ungrouped views give the same matches.
                return VaxResourceTree.SelectMany ( ( VaxTreeItem node ) => node.Items ).Where ( ( ResourceItem item ) => item.SourceType == sourceType ).ToList ();
            }
            // Returns null, not an empty list, when no tree has been built yet.
            return null;
        }

        internal void LoadVaxResource ( List<ResourceItem> resourceList )
        {
            _resourceList = resourceList;
            // Grouped nodes hold filtered copies of the list, while the single ungrouped node
            // holds the very list that was passed in.
            if ( ShowInGroup )
            {
                VaxResourceTree = new ObservableCollection<VaxTreeItem>
                {
                    new VaxTreeItem {
                        Name = "Door",
                        Items = resourceList.Where ( ( ResourceItem item ) => item.SourceType == SourceType.Door ).ToList ()
                    },
                    new VaxTreeItem {
                        Name = "Digital Input",
                        Items = resourceList.Where ( ( ResourceItem item ) => item.SourceType == SourceType.DigitalInput ).ToList ()
                    },
                    new VaxTreeItem {
                        Name = "Relay Output",
                        Items = resourceList.Where ( ( ResourceItem item ) => item.SourceType == SourceType.RelayOutput ).ToList ()
                    },
                    new VaxTreeItem {
                        Name = "Vax Action Plans",
                        Items = resourceList.Where ( ( ResourceItem item ) => item.SourceType == SourceType.ActionPlan ).ToList ()
                    }
                };
            }
            else
            {
                VaxResourceTree = new ObservableCollection<VaxTreeItem>
                {
                    new VaxTreeItem {
                        Name = "Ungrouped",
                        Items = resourceList
                    }
                };
            }
            // Each call removes this handler from every item before adding it, so reloading the
            // same list leaves one handler per item.
            foreach ( ResourceItem item in _resourceList )
            {
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Set by the tree's owner; while it is null, selection changes are not reported.
        /// </summary>
        public ICommand SelectionChangeCommand { get; set; }

        /// <summary>
        /// An IsSelected change on any item runs the command with a null parameter, so selecting a
        /// node that holds several items can run it once per item that changes.
        /// </summary>
        private void Item_PropertyChanged ( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "IsSelected" )
            {
                SelectionChangeCommand?.Execute ( null );
            }
        }

        public bool ShowInGroup
        {
            get => _showInGroup;
            set => SetProperty ( ref _showInGroup, value );
        }
    }

    /// <summary>
    /// One node of the tree: a label and the resources under it.
    /// </summary>
    public class VaxTreeItem : BindableBase
    {
        private string _name;
        private bool _isSelected;
        private List<ResourceItem> _items;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Setting a node passes the value to each of its Items, which must already be set; each
        /// item change then reaches the tree's SelectionChangeCommand through its handler.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty ( ref _isSelected, value );
                Items.ForEach ( delegate ( ResourceItem item )
                {
                    item.IsSelected = value;
                } );
            }
        }

        public List<ResourceItem> Items
        {
            get => _items;
            set => _items = value;
        }

        public string IconKey { get; set; }
    }
}

 /*
  * Adapts a Prism region to a DetachableTabControl. Views added to the region become tabs placed
  * by their ViewOrder, or are handed to the view manager when it reports them detached, and
  * removed views lose their tab. The first view flagged IsStartup becomes the selected tab for
  * that control; until one arrives, each newly added tab is selected. A navigation in any adapted
  * region selects the tab whose Name equals the target URI. Regions are AllActiveRegion, so tab
  * selection, not region activation, shows which view is current.
  */
 using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using Prism.Regions;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Bootstrapper
{
    public class TabControlRegionAdapter : RegionAdapterBase<DetachableTabControl>
    {
        IViewManager _viewManager;
        public TabControlRegionAdapter(IRegionBehaviorFactory factory,IViewManager viewManager) : base(factory)
        {
            _viewManager = viewManager;
        }


        /// <summary>
        /// Records, per tab control, whether a startup view has been added; it is also the list of
        /// controls the navigation handler searches.
        /// </summary>
        Dictionary<DetachableTabControl, bool> startupMap = new Dictionary<DetachableTabControl, bool>();
        protected override void Adapt(IRegion region, DetachableTabControl regionTarget)
        {
            region.NavigationService.Navigated += NavigationService_Navigated;
            startupMap[regionTarget] = false;
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    var tabs = regionTarget.Items;
                    // Every new item must implement IInjectableView; the foreach cast throws
                    // otherwise.
                    foreach (IInjectableView view in e.NewItems)
                    {
                        if(view is IDetachableView injectable && _viewManager.IsDetached(injectable))
                        {
                            _viewManager.Detach(injectable, regionTarget);
                        }
                        else
                        {
                            // ViewOrder is 1-based: ViewOrder 3 with five tabs inserts at index 2.
                            // Any index from 0 to tabs.Count is in range, and tabs.Count appends.
                            var modifiedViewOrder = view.ViewOrder - 1;
                            // Out of range, e.g. ViewOrder 0, or ViewOrder 9 with two tabs: the
                            // view goes before the first detachable tab with a higher ViewOrder,
                            // or at the end if none has one.
                            if (modifiedViewOrder > tabs.Count || modifiedViewOrder < 0)
                            {
                                if (tabs.Count == 0)
                                {
                                    tabs.Add(view);
                                }
                                else
                                {
                                    bool orderFound = false;
                                    for (int i = 0; i < tabs.Count; i++)
                                    {
                                        if (tabs[i] is IDetachableView innerTab && innerTab.ViewOrder > view.ViewOrder)
                                        {
                                            orderFound = true;
                                            tabs.Insert(i, view);
                                            break;
                                        }
                                    }

                                    if (!orderFound)
                                    {
                                        tabs.Add(view);
                                    }
                                }
                            }
                            else
                            {
                                tabs.Insert(modifiedViewOrder, view);
                            }
                            // Detached views never change the selection here. Until a startup view
                            // is seen, each added tab takes the selection, so without one the last
                            // tab added ends up selected.
                            if (view.IsStartup)
                            {
                                // A second startup view in the same control throws
                                // InvalidOperationException after that view has already been
                                // inserted as a tab.
                                if (startupMap[regionTarget])
                                {
                                    throw new System.InvalidOperationException("More than one view registered for Startup");
                                }
                                else
                                {
                                    startupMap[regionTarget] = true;
                                    regionTarget.SelectedItem = view;
                                }
                            }
                            else if (!startupMap[regionTarget])
                                regionTarget.SelectedItem = view;
                        }
                    }
                }
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    var tabs = regionTarget.Items;
                    foreach (var view in e.OldItems)
                    {
                        //Remove the view from the TabControl when it is removed from the region
                        tabs.Remove(view);
                    }
                }
            };
        }

        private void NavigationService_Navigated(object sender, RegionNavigationEventArgs e)
        {
            // Searches every control this adapter has adapted, not only the one whose region
            // raised the event. It selects the first view whose Name equals the URI's original
            // string; no match leaves the selection unchanged.
            foreach(var item in startupMap)
            {             
                foreach (var view in item.Key.Items)
                {
                    if (view is IInjectableView injectableView && injectableView.Name == e.Uri.OriginalString)
                    {
                        item.Key.SelectedItem = view;
                        return;
                    }
                }
            }
          
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}

/*
 * Connects a Prism region to a DetachableTabControl. Each view added to the region either becomes
 * a tab placed by its ViewOrder or, if the view manager reports it detached, is handed to the view
 * manager. Views removed from the region are removed from the tabs. A navigation in the region
 * selects the tab whose view Name matches the navigated URI. _startupMap records, per control,
 * whether a startup view has claimed the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Prism.Navigation.Regions;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Controls;

namespace Dravavik.Bootstrapper.Helpers;

public class TabControlRegionAdapter : RegionAdapterBase<DetachableTabControl>
{
	private readonly IViewManager _viewManager;
	private readonly Dictionary<DetachableTabControl, bool> _startupMap = new();

	public TabControlRegionAdapter(IRegionBehaviorFactory factory, IViewManager viewManager) : base(factory)
	{
		_viewManager = viewManager;
	}

	protected override void Adapt(IRegion region, DetachableTabControl regionTarget)
	{
		region.NavigationService.Navigated += NavigationService_Navigated;
		_startupMap[regionTarget] = false;
		region.Views.CollectionChanged += (_, e) =>
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				var collection = regionTarget.Items;
				foreach (IInjectableView newView in e.NewItems)
				{
					if (newView is IDetachableView view && _viewManager.IsDetached(view))
					{
						_viewManager.Detach(view, regionTarget);
					}
					else
					{
						// ViewOrder counts from 1. With 2 tabs, order 3 gives index 2, which
						// equals the count and so appends. Order 5 gives index 4, which is out of
						// range and takes the fallback below.
						int index = newView.ViewOrder - 1;
						if (index > collection.Count || index < 0)
						{
							// Add the view to the end of the list
							if (collection.Count == 0) collection.Add(newView);
							else
							{
								bool set = false;
								// Insert the view, if its order is smaller than any view
								for (int i = 0; i < collection.Count; i++)
								{
									// Only tabs that are IDetachableView are compared. For
									// example, with tabs of order 1 and 7, a new order 5 is
									// inserted at position 1.
									if (collection[i] is IDetachableView dview && dview.ViewOrder > newView.ViewOrder)
									{
										set = true;
										collection.Insert(i, newView);
										break;
									}
								}

								if (!set)
								{
									collection.Add(newView);
								}
							}
						}
						else
						{
							collection.Insert(index, newView);
						}

						// The first startup view keeps the selection for good. Until one arrives,
						// each new view takes the selection. A second startup view in the same
						// control throws.
						if (newView.IsStartup)
						{
							if (_startupMap[regionTarget])
							{
								throw new InvalidOperationException("More than one view registered for Startup");
							}
							_startupMap[regionTarget] = true;
							regionTarget.SelectedItem = newView;
						}
						else if (!_startupMap[regionTarget])
						{
							regionTarget.SelectedItem = newView;
						}
					}

				}

			}
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				var collection = regionTarget.Items;
				foreach (object viewToRemove in e.OldItems)
				{
					collection.Remove(viewToRemove);
				}
			}
		};
	}

	private void NavigationService_Navigated(object sender, RegionNavigationEventArgs e)
	{
		// Searches every adapted control and stops at the first view whose Name equals the URI
		// string.
		foreach (var tab in _startupMap)
		{
			foreach (object view in tab.Key.Items)
			{
				if (view is IInjectableView inject && inject.Name == e.Uri.OriginalString)
				{
					tab.Key.SelectedItem = view;
					return;
				}
			}
		}
	}

	protected override IRegion CreateRegion() => new AllActiveRegion();
}

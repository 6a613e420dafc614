using System.Windows;
using System.Windows.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Resources.Views;

namespace Dravavik.Configuration.Helper;

/// <summary>
/// Picks the preview template for a view's layout by resource key.
/// </summary>
public class LayoutPreviewSelector : DataTemplateSelector
{
	/// <summary>
	/// For MVP we are supporting only one kind of layout Derived/Custom.
	/// If we want to support other kind of grid layouts we can add them here.
	/// </summary>
	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		// No template is returned for a null item or a container that is not a FrameworkElement.
		if (container is FrameworkElement element && item != null)
		{
			if (item is GridVm gridVm)
			{

				// An empty or whitespace TemplateKey falls back to Basic_Layout_1.
				var layoutKey = string.IsNullOrWhiteSpace(gridVm.TemplateKey) ? LayoutTemplateKeys.Basic_Layout_1 : gridVm.TemplateKey;
				// The key is looked up from the enclosing UserControl so its resources are
				// searched; a null result fails here.
				var userControl = TreeHelper.FindParent<UserControl>(element);
				// Returns null if the key is not found or the resource is not a DataTemplate.
				return userControl.TryFindResource(layoutKey) as DataTemplate;
			}
		}

		return null;
	}
}

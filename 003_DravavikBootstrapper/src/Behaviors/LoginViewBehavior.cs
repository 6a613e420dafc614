/*
 * Attaches to a UserControl and exposes a bindable OnLogin flag. When that flag changes, the
 * property-changed callback fetches the control the behavior is attached to.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Dravavik.Bootstrapper.Behaviors;

public class LoginViewBehavior : Behavior<UserControl>
{
	public static readonly DependencyProperty OnLoginProperty =
		DependencyProperty.Register(nameof(OnLogin), typeof(bool), typeof(LoginViewBehavior), new PropertyMetadata(false,
			(o, _) =>
			{
				// The callback runs on every change of OnLogin, so this check limits the work to a
				// new value of true.
				if ((bool)o.GetValue(OnLoginProperty))
				{
					if (o is LoginViewBehavior behavior)
					{
						var lv = behavior.AssociatedObject;
					}
				}
			}));

	protected override void OnAttached()
	{
		base.OnAttached();
	}

	public bool OnLogin
	{
		get => (bool)GetValue(OnLoginProperty);
		set => SetValue(OnLoginProperty, value);
	}
}

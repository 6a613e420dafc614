/*
 * Attaches to a UserControl as a XAML behavior and exposes a bindable OnLogin flag, a dependency
 * property defaulting to false whose change callback reacts only when the flag turns true.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Dravavik.Bootstrapper.Behaviors
{
    public class LoginViewBehavior : Behavior<UserControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
        }

        public bool OnLogin
        {
            get { return (bool)GetValue(OnLoginProperty); }
            set { SetValue(OnLoginProperty, value); }
        }

        #region Property registration

        public static readonly DependencyProperty OnLoginProperty =
            DependencyProperty.Register("OnLogin", typeof(bool), typeof(LoginViewBehavior), new PropertyMetadata(false, (o, e) =>
            {
                var newValue = (bool)e.NewValue;

                if (newValue)
                {
                    // The callback is static, so the behavior instance comes from the sender; a
                    // sender of any other type ends it here.
                    var behavior = o as LoginViewBehavior;
                    if (behavior == null)
                        return;

                    var obj = behavior.AssociatedObject;
                }
            }));
        #endregion
    }
}

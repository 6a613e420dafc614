/*
 * On each mouse move over the attached element, sends a bound command a flag telling whether the
 * pointer is left of the element's horizontal center, together with the element's DataContext.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Dravavik.Search.Behaviors
{
    public class MousePositionBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty NotifyMousePositionCommandProperty =
            DependencyProperty.Register(nameof(NotifyMousePositionCommand), typeof(ICommand), typeof(MousePositionBehavior));

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += AssociatedObject_MouseMove;
        }

        public ICommand NotifyMousePositionCommand
        {
            get => (ICommand)GetValue(NotifyMousePositionCommandProperty);
            set => SetValue(NotifyMousePositionCommandProperty, value);
        }

        private void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
        {
            var control = sender as FrameworkElement;
            // The center is recomputed from ActualWidth and ActualHeight on every move, so it
            // follows resizing; only X is compared.
            var half = new Point(control.ActualWidth / 2, control.ActualHeight / 2);
            var position = e.GetPosition(control);
            var dataSource = control.DataContext;

            // The comparison is strict. For example, with a width of 200, half.X is 100, so X 99
            // gives true and X 100 gives false.
            var isLeftOfCenter = half.X > position.X;

            // Item1 is the left-of-center flag and Item2 is the DataContext, which may be null.
            var parameters = new Tuple<bool, object>(isLeftOfCenter, dataSource);

            // With no command bound, moves are ignored; CanExecute is not consulted before
            // Execute.
            NotifyMousePositionCommand?.Execute(parameters);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= AssociatedObject_MouseMove;
        }
    }
}

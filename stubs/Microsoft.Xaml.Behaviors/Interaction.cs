// Stand-in for Microsoft.Xaml.Behaviors' Interaction and BehaviorCollection (package not served here): the
// attached Behaviors collection through which the project's Behavior<T> classes get their element, from code
// (Interaction.GetBehaviors(element).Add(...)) or xaml (<i:Interaction.Behaviors>).
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
            new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as BehaviorCollection)?.Detach();
            (e.NewValue as BehaviorCollection)?.Attach(d);
        }
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject _associatedObject;

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Attaching again simply overwrites the element in this stub; the library throws when the
        /// collection is already attached to another object.
        /// </summary>
        internal void Attach(DependencyObject obj)
        {
            _associatedObject = obj;
            foreach (var behavior in this)
                behavior.Attach(obj);
        }

        internal void Detach()
        {
            foreach (var behavior in this)
                behavior.Detach();
            _associatedObject = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.Action == NotifyCollectionChangedAction.Reset)
                return;
            // The same behavior may be added twice here; the library's collection throws on a
            // duplicate.
            if (e.NewItems != null && _associatedObject != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_associatedObject);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}

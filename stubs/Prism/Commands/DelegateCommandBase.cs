// Stand-in for Prism's DelegateCommandBase (Prism is not served here), written from the project's callers.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>An ICommand whose CanExecuteChanged is raised on demand or when an observed property changes.</summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
        private readonly HashSet<string> _observedPaths = new HashSet<string>();

        public event EventHandler CanExecuteChanged;

        /// <summary>Whether the command belongs to the active view.</summary>
        public bool IsActive { get; set; }

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
                return;
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        /// <summary>Raises CanExecuteChanged whenever the property at the end of the expression (or any owner on its path) changes.</summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            var key = propertyExpression.ToString();
            if (!_observedPaths.Add(key))
                throw new ArgumentException($"{key} is already being observed.", nameof(propertyExpression));
            PropertyObserver.Observe(propertyExpression.Body, RaiseCanExecuteChanged);
        }
    }

    /// <summary>Follows a member path such as () => A.B.C and calls back when any link of it changes.</summary>
    internal sealed class PropertyObserver
    {
        private readonly List<MemberInfo> _members;
        private readonly Func<object> _root;
        private readonly Action _changed;
        private readonly List<(INotifyPropertyChanged Owner, PropertyChangedEventHandler Handler)> _hooks = new();

        private PropertyObserver(Func<object> root, List<MemberInfo> members, Action changed)
        {
            _root = root;
            _members = members;
            _changed = changed;
            Hook();
        }

        public static void Observe(Expression body, Action changed)
        {
            var members = new List<MemberInfo>();
            var expression = body;
            while (expression is MemberExpression member)
            {
                members.Insert(0, member.Member);
                expression = member.Expression;
            }
            if (members.Count == 0 || expression == null)
                throw new NotSupportedException("Only member paths on an instance, such as () => Property, can be observed.");
            var root = Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile();
            _ = new PropertyObserver(root, members, changed);
        }

        // Subscribes to each owner on the path; a change of a link in the middle re-subscribes the rest.
        private void Hook()
        {
            foreach (var (owner, handler) in _hooks)
                owner.PropertyChanged -= handler;
            _hooks.Clear();
            var current = _root();
            for (var i = 0; i < _members.Count && current != null; i++)
            {
                var member = _members[i];
                var last = i == _members.Count - 1;
                if (current is INotifyPropertyChanged notifier)
                {
                    PropertyChangedEventHandler handler = (_, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != member.Name)
                            return;
                        if (!last)
                            Hook();
                        _changed();
                    };
                    notifier.PropertyChanged += handler;
                    _hooks.Add((notifier, handler));
                }
                if (!last)
                    current = member is FieldInfo field ? field.GetValue(current) : ((PropertyInfo)member).GetValue(current);
            }
        }
    }
}

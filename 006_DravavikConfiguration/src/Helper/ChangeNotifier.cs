/*
 * Base view model that derives a dirty flag and an error flag from its own registered properties,
 * child notifiers and observable collections, and passes both upward through events. Derived
 * classes register a change check per property name, plus child objects and collections. The
 * handler wired in the constructor re-runs those checks whenever a registered property raises a
 * change. Children report back through IsDirtyChanged and OnErrorChanged, so a parent that
 * registers this object hears about its changes in turn. Collections are compared against a JSON
 * snapshot taken at registration and refreshed by ResetChangeStatus.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Dravavik.Common.UI.ViewModels;
namespace Dravavik.Configuration.Helper
{
    public abstract class ChangeNotifier : LocaleVm
    {
        /// <summary>
        /// Maps a property name to a function that answers whether that property differs from its
        /// baseline; every function is re-run on each dirty check.
        /// </summary>
        private readonly Dictionary<string, Func<bool>> _props = new Dictionary<string, Func<bool>>();
        /// <summary>
        /// Used as a set of child notifiers: the value is always null, and TryAdd keeps a child
        /// from being subscribed twice.
        /// </summary>
        private readonly ConcurrentDictionary<ChangeNotifier, object> _objects = new ConcurrentDictionary<ChangeNotifier, object>();
        //unique id is hash code of collection.
        private readonly Dictionary<int, string> _colMap = new Dictionary<int, string>();
        /// <summary>
        /// Keyed like _colMap; holds each registered collection so ResetChangeStatus can
        /// re-serialize it.
        /// </summary>
        private readonly Dictionary<int, object> _colRefs = new Dictionary<int, object>();
        /// <summary>
        /// Holds the last known items only for collections registered through RegisterCollection;
        /// whether a key is present decides how a collection change is diffed.
        /// </summary>
        private readonly Dictionary<int, List<ChangeNotifier>> _colItems = new Dictionary<int, List<ChangeNotifier>>();

        /// <summary>
        /// Result of the latest collection comparison: one flag shared by all collections and
        /// overwritten by whichever collection raised the most recent change.
        /// </summary>
        private bool _isChanged = false;
        /// <summary>
        /// When true, any child in error makes this object erroneous; when false, it is erroneous
        /// only when every child has an error.
        /// </summary>
        protected bool _errorsAreCollective = true;

        private bool _hasError = false;
        public event EventHandler<bool> OnErrorChanged;

        public bool HasError
        {
            get => _hasError;
            protected set
            {
                SetProperty(ref _hasError, value);
            }
        }

        /// <summary>
        /// Read only at registration time, so children registered while this is false never get
        /// their error event subscribed.
        /// </summary>
        protected bool TrackErrors { get; set; } = false;

        private bool _isDirty = false;
        public event Action<bool> IsDirtyChanged;
        public bool IsDirty
        {
            get => _isDirty;
            protected set
            {
                SetProperty(ref _isDirty, value);
            }
        }

        /// <summary>
        /// Raises IsDirtyChanged on every call, even when the value is unchanged, which is how
        /// parents re-check.
        /// </summary>
        protected void SetDirty(bool value)
        {
            IsDirty = value;
            IsDirtyChanged?.Invoke(value);
        }

        protected void SetError(bool value)
        {
            HasError = value;
            OnErrorChanged?.Invoke(this, value);
        }

        protected ChangeNotifier()
        {
            PropertyChanged += ChangeNotifier_PropertyChanged;
        }

        // Inherited derived classes are expected to call RegisterProp 
        public virtual void SubscribeNotifs()
        {
            // add all subscriptions necessary for derived class.
        }

        /// <summary>
        /// Unregistered names are ignored, and so are null names, which by convention mean that all
        /// properties changed.
        /// </summary>
        private void ChangeNotifier_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null)
            {
                if (_props.ContainsKey(e.PropertyName))
                    ValidateChanges(_props[e.PropertyName]());
            }
        }

        private void ValidateErrors(bool hasError, ChangeNotifier sender)
        {
            // Precedence makes this (_errorsAreCollective && hasError) ||
            // CheckObjectErrors(sender); in collective mode the second term already covers the
            // first.
            SetError(_errorsAreCollective && hasError || CheckObjectErrors(sender));
        }

        private void ValidateChanges(bool changedVal)
        {
            // The object is dirty if any source is dirty, so a registered property returning to
            // its baseline still leaves it dirty while one child stays dirty.
            SetDirty(_isChanged || changedVal || CheckProps() || CheckObjects());
        }

        private bool CheckProps()
        {
            foreach (var item in _props.Values)
            {
                if (item()) return true;
            }

            return false;
        }

        private bool CheckObjects()
        {
            foreach (var item in _objects)
            {
                if (item.Key.IsDirty) return true;
            }

            return false;
        }

        private bool CheckObjectErrors(ChangeNotifier sender)
        {
            if (_errorsAreCollective)
            {
                foreach (var item in _objects)
                {
                    if (item.Key.HasError) return true;
                }

                return false;
            }

            if (sender.HasError)
            {
                // Example: with children A, B and C and only A and B in error, this gives false
                // because C is clean; once C is in error too, it returns true.
                return !_objects.Any(v => v.Key != sender && !v.Key.HasError);
            }
            return false;
        }

        /// <summary>
        /// Registering the same name again replaces its check, so the last registration wins.
        /// </summary>
        public void RegisterProp(string propName, Func<bool> action)
        {
            if (!_props.TryAdd(propName, action))
                _props[propName] = action;
        }

        public void RegisterObject(ChangeNotifier obj, bool delete = false)
        {
            // Skipping null lets the collection handler pass items cast with as that are not
            // ChangeNotifier.
            if (obj == null) return;

            if (!delete)
            {
                if (_objects.TryAdd(obj, null)) // null because not applicable to use object
                {
                    obj.IsDirtyChanged += Obj_IsDirtyChanged;
                    if (TrackErrors)
                        obj.OnErrorChanged += Obj_OnErrorChanged;
                }
            }
            else
            {
                // Both handlers are detached regardless of TrackErrors; removing a handler that
                // was never added has no effect.
                if (_objects.TryRemove(obj, out _))
                {
                    obj.IsDirtyChanged -= Obj_IsDirtyChanged;
                    obj.OnErrorChanged -= Obj_OnErrorChanged;
                }
            }
        }

        private void Obj_OnErrorChanged(object sender, bool hasError)
        {
            ValidateErrors(hasError, sender as ChangeNotifier);
        }

        public void RegisterCollection<TK>(ObservableCollection<TK> obj, bool delete = false) where TK : ChangeNotifier
        {
            // ObservableCollection does not override GetHashCode, so this key follows the
            // collection instance rather than its contents.
            var key = obj.GetHashCode();  // default hash code
            // register item props
            foreach (var v in obj)
                RegisterObject(v, delete);

            if (delete)
            {
                obj.CollectionChanged -= Obj_CollectionChanged;
                _colMap.Remove(key);    // Destroys collection represention.
                _colRefs.Remove(key);
                _colItems.Remove(key);
            }
            else
            {
                // This JSON string is the baseline for every later change until ResetChangeStatus
                // refreshes it.
                var collStr = JsonConvert.SerializeObject(obj);
                if (_colMap.TryAdd(key, collStr))
                {
                    obj.CollectionChanged += Obj_CollectionChanged;
                    _colRefs[key] = obj;
                    _colItems[key] = obj.Cast<ChangeNotifier>().ToList();
                }
            }
        }

        /// <summary>
        /// Items present at registration are not added as children, and changes are detected by the
        /// JSON snapshot; the change handler still registers added items that are ChangeNotifier
        /// instances.
        /// </summary>
        public void RegisterPassiveItemCollection<TK>(ObservableCollection<TK> obj, bool delete = false)
        {
            var key = obj.GetHashCode();  // default hash code
            if (delete)
            {
                obj.CollectionChanged -= Obj_CollectionChanged;
                _colMap.Remove(key);    // Destroys collection represention.
                _colRefs.Remove(key);
            }
            else
            {
                var collStr = JsonConvert.SerializeObject(obj);
                if (_colMap.TryAdd(key, collStr))
                {
                    obj.CollectionChanged += Obj_CollectionChanged;
                    _colRefs[key] = obj;
                }
            }
        }

        private void Obj_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var key = sender.GetHashCode();
            if (_colItems.TryGetValue(key, out var oldItems))
            {
                // Registered collections are compared with their last known items, which covers
                // every action including Reset and Replace.
                var newItems = ((System.Collections.IEnumerable)sender).OfType<ChangeNotifier>().ToList();
                // Items no longer present are unsubscribed; every current item is registered
                // again, and TryAdd ignores the ones already watched.
                foreach (var v in oldItems.Except(newItems))
                    RegisterObject(v, true);  // delete item from watch list.
                foreach (var v in newItems)
                    RegisterObject(v);
                _colItems[key] = newItems;
            }
            else
            {
                // Passive collections use the event's own item lists instead of a stored item
                // list.
                if (e.OldItems != null)
                    foreach (var v in e.OldItems)
                        RegisterObject(v as ChangeNotifier, true);  // delete item from watch list.
                if (e.NewItems != null)
                    foreach (var v in e.NewItems)
                        RegisterObject(v as ChangeNotifier);
            }

            // Validate if collection has been changed.
            var oldCollStr = _colMap[sender.GetHashCode()];
            var newCollStr = JsonConvert.SerializeObject(sender);
            // Example: adding an item and then removing it yields JSON equal to the snapshot, so
            // _isChanged goes back to false; letter case differences are ignored.
            _isChanged = !string.Equals(oldCollStr, newCollStr, StringComparison.OrdinalIgnoreCase);
            ValidateChanges(_isChanged);
        }

        private void Obj_IsDirtyChanged(bool isDirty)
        {
            // A clean report from a child does not make this object clean while another source is
            // still dirty.
            ValidateChanges(isDirty);    // This is listened to when _objects are changed.
        }

        public virtual void ResetChangeStatus()
        {
            _isChanged = false;
            foreach (var v in _colRefs)
                _colMap[v.Key] = JsonConvert.SerializeObject(v.Value);
            // Uses the property setter rather than SetDirty, so IsDirtyChanged is not raised;
            // property checks and children are not reset here.
            IsDirty = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Drops property checks and child subscriptions; collection subscriptions and
            // snapshots stay in place.
            ClearRegistries();
        }

        protected void ClearRegistries()
        {
            _props.Clear();
            foreach (var v in _objects)
            {
                v.Key.IsDirtyChanged -= Obj_IsDirtyChanged;
                v.Key.OnErrorChanged -= Obj_OnErrorChanged;
            }
            _objects.Clear();
        }
    }
}

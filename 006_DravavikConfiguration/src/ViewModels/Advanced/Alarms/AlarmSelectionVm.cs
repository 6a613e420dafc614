/*
 * Base for the alarm pane's multi-choice lists. LoadItems hooks each item's property changes, and
 * LoadSelection sets the selection without reacting to it and registers it as the baseline. Each
 * later IsSelected toggle rebuilds SelectedItems and DisplayText, then runs OnSelectedChanged with
 * the subclass's type name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Advanced.Actions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    /// <summary>
    /// Multi-choice pick list of the alarm pane (roles, users): the selection is rebuilt from the items'
    /// IsSelected on every toggle, and it counts as changed while it differs from the loaded one.
    /// </summary>
    public abstract class AlarmSelectionVm : ChangeNotifier
    {
        private readonly string _placeholderKey;
        /// <summary>
        /// Set while LoadSelection changes IsSelected in bulk, so those changes neither rebuild the
        /// selection item by item nor report a user toggle.
        /// </summary>
        private bool _ignorePropChange;
        private string _displayText;
        private List<ItemVm> _items = [];
        private List<ItemVm> _selectedItems = [];

        protected AlarmSelectionVm(string placeholderKey)
        {
            _placeholderKey = placeholderKey;
        }

        public ICommand OnSelectedChanged { get; set; }

        public string DisplayText
        {
            // The placeholder shows until a selection has been computed.
            get => _displayText ?? _localeService.GetLocaleString(_placeholderKey);
            private set => SetProperty(ref _displayText, value);
        }

        public List<ItemVm> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public List<ItemVm> SelectedItems
        {
            get => _selectedItems;
            private set => SetProperty(ref _selectedItems, value);
        }

        internal void Reset()
        {
            ClearRegistries();
            ResetChangeStatus();
        }

        protected void LoadItems(List<ItemVm> items)
        {
            // Handlers leave the old items before the list is replaced, so a dropped item no
            // longer triggers updates.
            Items.ForEach(v => v.PropertyChanged -= Item_PropertyChanged);
            Items = items ?? [];
            Items.ForEach(v => v.PropertyChanged += Item_PropertyChanged);
        }

        /// <summary>
        /// Selects the items whose Id is given and takes that selection as the unchanged baseline.
        /// </summary>
        protected void LoadSelection(IEnumerable<string> ids)
        {
            _ignorePropChange = true;
            // A null id list deselects every item.
            Items.ForEach(v => v.IsSelected = ids?.Contains(v.Id) == true);
            _ignorePropChange = false;
            UpdateSelection();
            var selected = SelectedItems;
            // The selection is compared item by item in list order; for example, loading A and C,
            // then turning C off and on again, gives A, C once more, so the list counts as
            // unchanged.
            RegisterProp(nameof(SelectedItems), () => !SelectedItems.SequenceEqual(selected));
        }

        private void UpdateSelection()
        {
            SelectedItems = Items.Where(v => v.IsSelected).ToList();
            // Example: two selected items show the count 2 followed by ResourceKeys.Selected; none
            // selected shows the placeholder.
            DisplayText = SelectedItems.Count > 0
                ? $"{SelectedItems.Count} {ResourceKeys.Selected}"
                : _localeService.GetLocaleString(_placeholderKey);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_ignorePropChange || e.PropertyName != nameof(ItemVm.IsSelected)) return;

            UpdateSelection();
            // The subclass's type name tells the shared handler which list changed.
            OnSelectedChanged?.Execute(GetType().Name);
        }
    }
}

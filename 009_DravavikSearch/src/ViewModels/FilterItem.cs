/*
 * Bindable list item pairing a display text and a selection flag with a string key and a payload.
 * Only DisplayText and IsSelected raise change notifications.
 */
using Prism.Mvvm;

namespace Dravavik.Search.ViewModels
{
    internal class FilterItem<T> : BindableBase
    {
        #region Fields
        private string _displayText;
        private bool _isSelected;
        #endregion Fields

        #region Properties
        public string DisplayText
        {
            get => _displayText;
            set => SetProperty(ref _displayText, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string Key { get; set; }

        public T Item { get; set; }
        #endregion Properties
    }
}

using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources
{
    /// <summary>
    /// One tab of a channel's settings: its header and icon, whether it is the selected tab, whether
    /// it shows the save/cancel footer, and the spinner over the tab while it saves.
    /// </summary>
    public abstract class TabItemBaseVm : ChangeNotifier
    {
        private string _header;
        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        private string _iconKey;
        public string IconKey
        {
            get => _iconKey;
            set => SetProperty(ref _iconKey, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private bool _showFooter;
        public bool ShowFooter
        {
            get => _showFooter;
            set => SetProperty(ref _showFooter, value);
        }

        private bool _showGlobalSpinner;
        public bool ShowGlobalSpinner
        {
            get => _showGlobalSpinner;
            set => SetProperty(ref _showGlobalSpinner, value);
        }
    }
}

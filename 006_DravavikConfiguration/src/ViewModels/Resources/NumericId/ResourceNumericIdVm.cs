using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Resources.NumericId
{
    /// <summary>
    /// One resource row of the numeric ID page: its numeric ID (shortcut number) as edited, checked by
    /// the validator the page shares among all rows, and tracked by ChangeDetectorObject, which the
    /// page registers to learn that a row is dirty or in error.
    /// </summary>
    public class ResourceNumericIdVm : ResourceTreeItem
    {
        public ResourceNumericIdVm(ResourceModel resourceModel, ISystemLogger systemLogger, IResourceVmFactory resourceVmFactory)
            : base(resourceModel, systemLogger, resourceVmFactory)
        {
            ChangeDetectorObject = new ChangeDetector(resourceModel?.ShortcutNumberString);
        }

        public ChangeDetector ChangeDetectorObject { get; }

        public ShortcutNumberValidator ShortcutNumberValidator { get; set; }

        public string ShortcutNumber
        {
            get => ChangeDetectorObject.ShortcutNumber;
            set
            {
                ChangeDetectorObject.ShortcutNumber = value;
                ChangeDetectorObject.SetValid(ShortcutNumberValidator?.IsValid(this, value) ?? true);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dirty while the numeric ID differs from the one loaded.
        /// </summary>
        public class ChangeDetector : ChangeNotifier
        {
            private readonly string _loadedShortcutNumber;
            private string _shortcutNumber;

            public ChangeDetector(string shortcutNumber)
            {
                _loadedShortcutNumber = _shortcutNumber = shortcutNumber ?? string.Empty;
                RegisterProp(nameof(ShortcutNumber), () => ShortcutNumber != _loadedShortcutNumber);
            }

            public string ShortcutNumber
            {
                get => _shortcutNumber;
                set => SetProperty(ref _shortcutNumber, value ?? string.Empty);
            }

            public void SetValid(bool isValid) => SetError(!isValid);
        }
    }
}

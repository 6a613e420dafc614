using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
    /// <summary>
    /// One section of a device's advanced settings. AdvancedSettingsVm loads the chosen section for
    /// the device, and saves or resets it before it unloads it for another section.
    /// </summary>
    public abstract class SettingBaseVm : ChangeNotifier
    {
        private bool _isSelected;
        private ICommand _saveCommand;

        /// <summary>
        /// The section's name in the dialog's list.
        /// </summary>
        public string Header { get; protected set; }

        /// <summary>
        /// The section's own Save button, enabled while it has unsaved changes.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ??= new DelegateCommand(Save, () => IsDirty).ObservesProperty(() => IsDirty);

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Reads the section's settings of the device the model names (its Id and user name).
        /// </summary>
        public abstract void Load(UpdateDeivceReqModel deviceModel);

        public abstract void Save();

        public abstract void Reset();

        public virtual void Unload()
        {
            IsSelected = false;
        }
    }
}

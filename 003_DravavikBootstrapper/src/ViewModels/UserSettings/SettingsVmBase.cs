using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// Base for settings pages: Init loads values and takes a snapshot, Save writes them back, and
    /// Reset restores the snapshot.
    /// </summary>
    public abstract class SettingsVmBase : Common.UI.Helpers.ChangeNotifier
    {
        /// <summary>
        /// Each subclass fills this in UpdateClonedObject; Reset and IsDirty compare against it.
        /// </summary>
        protected SettingsVmBase Cloned;
        public abstract void Save(IUserSettingsService userSettingsService);
        public abstract void Init(UserSettingsModel userSettings);
        public abstract void Reset();
        protected abstract void UpdateClonedObject();

        public int Order { get; set; }
        public string Header { get; set; }
        public string Help { get; set; }
        public string IconKey { get; set; }
        /// <summary>
        /// What the settings dialog asks before it saves, resets or leaves a page; the pages that
        /// only override IsDirty answer through it.
        /// </summary>
        public virtual bool IsDirtyVm() => IsDirty;
        private bool _isLicensed = true;
        public bool IsLicensed
        {
            get => _isLicensed;
            set => SetProperty(ref _isLicensed, value);
        }
    
        /// <summary>
        /// Reset runs only when IsDirtyVm reports changes.
        /// </summary>
        public virtual void Cancel()
        {
            if (IsDirtyVm())
            {
                Reset();
            }
        }
    }
}

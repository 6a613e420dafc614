/*
 * Presents the user's interface language choice as a settings page. Init loads the stored locale,
 * takes a JSON snapshot and asks the locale service to load that locale. The UI then edits
 * SelectedLocale, while IsDirty compares it with the snapshot and Reset restores it. Cancel
 * instead goes back to the service's current locale. Save writes a non-blank choice back into the
 * user settings model.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// With opt-in serialization, only members marked JsonProperty go into the copy made by
    /// UpdateClonedObject, and here that is SelectedLocale alone.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LanguageSettingsVm : SettingsVmBase
    {
        /// <summary>
        /// Set by an as-cast from the injected service, so it is null when the service is not a
        /// LocaleService; the locale list is read from it.
        /// </summary>
        private LocaleService _localeExtensions;

        string _selectedLocaleDesc;

        [JsonIgnore]
        public string SelectedLocaleDesc
        {
            get { return _selectedLocaleDesc; }
            private set { SetProperty(ref _selectedLocaleDesc, value); }
        }

        string _selectedLocale;

        [JsonProperty]
        public string SelectedLocale
        {
            get
            {
                return _selectedLocale;
            }
            set
            {
                SetProperty(ref _selectedLocale, value);

                // A locale missing from LocaleList is described by its own name.
                if (!string.IsNullOrWhiteSpace(value) && LocaleList != null)
                {
                    string desc;
                    // This is skipped when the value is blank or LocaleList is null, and
                    // SelectedLocaleDesc then keeps its previous text.
                    SelectedLocaleDesc = LocaleList.TryGetValue(SelectedLocale, out desc) ? desc : value;
                }
            }
        }

        Dictionary<string, string> _localeList;

        public Dictionary<string, string> LocaleList
        {
            get { return _localeList; }
            set { SetProperty(ref _localeList, value); }
        }

        public LanguageSettingsVm(ILocaleService localeService)
        {
            SubscribeLocaleChange();

            Order = 4;
            IconKey = IconKeys.Language;
            Header = "language";
            _localeExtensions = localeService as LocaleService;
            // Stays null when the service is not a LocaleService, which also leaves
            // SelectedLocaleDesc unset by the SelectedLocale setter.
            LocaleList = _localeExtensions?.LocaleStrings;
            
            Help = "Select the desired language from the available translations (Words missing translation will still be shown in English)";
        }

        public override void Init(UserSettingsModel userSettings)
        {
            // The stored locale is applied before the snapshot is taken, so a freshly initialised
            // page is not dirty.
            SelectedLocale = userSettings.LocalSettings.SelectedLocale;
            UpdateClonedObject();
            _localeExtensions.LoadLocale(SelectedLocale);
        }

        protected override void UpdateClonedObject()
        {
            // Deep copy by a JSON round trip, which keeps only the opted-in SelectedLocale.
            Cloned = JsonConvert.DeserializeObject<LanguageSettingsVm>(JsonConvert.SerializeObject(this));
        }

        public override void Save(IUserSettingsService userSettingsService)
        {
            // A blank selection never overwrites the stored locale.
            if (!string.IsNullOrWhiteSpace(SelectedLocale))
            {
                userSettingsService.UserSettings.LocalSettings.SelectedLocale = SelectedLocale;
            }
        }

        public override void Cancel()
        {
            // Reverts to the locale the service currently has loaded, not to the snapshot that
            // Reset uses.
            SelectedLocale = _localeExtensions.CurrentLocale;
        }

        /// <summary>
        /// While no snapshot exists, Equals treats the missing clone as equal, so the page reads
        /// clean.
        /// </summary>
        public override bool IsDirty => !Equals(Cloned as LanguageSettingsVm);

        bool Equals(LanguageSettingsVm other)
        {
            if (other == null)
            {
                return true;
            }

            // Ordinal string comparison, so "en" and "EN" count as different selections.
            return SelectedLocale == other.SelectedLocale;
        }

        public override void Reset()
        {
            LanguageSettingsVm other = Cloned as LanguageSettingsVm;

            SelectedLocale = other.SelectedLocale;
        }
    }
}

/*
 * Rule that matches audit entries by sub-event type, with an equals or not-equals operator. The
 * list shows localized labels, and a dictionary maps each label back to a fixed key. A single
 * choice is kept in step between SelectedEventValue and SelectedEventVm, using the same
 * mutual-setter pattern as the base operator selection. FilterText narrows the list view. GetState
 * exports the operator with the fixed key rather than the label.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels
{
    public class EventRule : BaseRule
    {
        #region Fields
        private List<string> _eventValues;
        private List<SelectableVm<string>> _eventValueCollection;  
        private SelectableVm<string> _selectedEventVm;
        private string _selectedEventValue;
        private DelegateCommand _clearEventFilterCommand;
        private string _filterText;
        private ICollectionView _eventCollectionView;

        /// <summary>
        /// Maps each localized label shown in the list to the fixed, non-localized key sent in the
        /// state.
        /// </summary>
        private Dictionary<string, string> dictionary { get; set; }
        #endregion Fields
        
        #region Properties
        /// <summary>
        /// A non-null list builds new selectable items, and their setter resets the view to the
        /// full list.
        /// </summary>
        public List<string> EventValues { get => _eventValues; set {
                SetProperty(ref _eventValues, value);
                if (_eventValues != null)
                {
                    var col = new List<SelectableVm<string>>();
                    _eventValues.ForEach(d => col.Add(new SelectableVm<string>(d)));
                    EventValueCollection = col;
                }
            } }
        public List<SelectableVm<string>> EventValueCollection { get => _eventValueCollection; set { SetProperty(ref _eventValueCollection, value); EventCollectionView = CollectionViewSource.GetDefaultView(_eventValueCollection); } }
        public SelectableVm<string> SelectedEventVm
        {
            get => _selectedEventVm;
            set
            {
                // Null is ignored, which is why Restore and Reset write the fields directly to
                // clear the choice.
                if (value == null) return;
                if (_selectedEventVm != null)
                {
                    _selectedEventVm.IsSelected = false;
                }
                SetProperty(ref _selectedEventVm, value);
                _selectedEventVm.IsSelected = true;

                SelectedEventValue = value.Item;
            }
        }
        public string SelectedEventValue
        {
            get => _selectedEventValue;
            set
            {
                if (value == null) return;

                SetProperty(ref _selectedEventValue, value);

                if (EventValueCollection != null)
                {
                    // Clears all ticks so only the item matched below stays ticked.
                    EventValueCollection.ForEach(d => d.IsSelected = false);
                }

                // Stops recursion, because SelectedEventVm assigns this property back. First
                // throws when the value matches no item.
                if (_selectedEventVm?.Item != value)
                    SelectedEventVm = EventValueCollection.First(d => d.Item.Equals(_selectedEventValue));

                SelectedEventVm.IsSelected = true;
            }
        }

        #endregion Properties
        public DelegateCommand ClearEventFilterTextCommand
        {
            // Created once on first use. Clearing the text shows the full list again.
            get { return _clearEventFilterCommand ?? (_clearEventFilterCommand = new DelegateCommand(() => { FilterText = string.Empty; })); }
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                SetProperty(ref _filterText, value);

                // Trimmed, case-insensitive substring match on the label. There is no dummy item
                // here.
                var coll = string.IsNullOrWhiteSpace(FilterText)
                            ? EventValueCollection
                            : EventValueCollection.Where(v => v.Item.Contains(FilterText.Trim(), System.StringComparison.OrdinalIgnoreCase)).ToList();
                EventCollectionView = CollectionViewSource.GetDefaultView(coll);
            }
        }

        public ICollectionView EventCollectionView { get => _eventCollectionView; set => SetProperty(ref _eventCollectionView, value); }

        /// <summary>
        /// SubRules must be set before SelectedRule, and the dictionary must be built before
        /// EventValues, because its keys become the list.
        /// </summary>
        public EventRule(ILocaleService _localeService)
        {
            DisplayText = _localeService.GetLocaleString("subEventType");
            SubRules = new List<string>() 
            {        
                _localeService.GetLocaleString("equals"), 
                _localeService.GetLocaleString("notEquals")
            };
            SelectedRule = SubRules[0];

            dictionary = GetSubeventTypes();
            // The list order follows the dictionary's key order. The localized labels must all
            // differ, or building the dictionary throws on the duplicate key.
            EventValues = dictionary.Keys.ToList();
        }

        internal override bool IsValid()
        {
            return _selectedEventValue != null;
        }
        internal override void Restore(BaseRule cloned)
        {
            // The cast throws if the other rule is not an EventRule.
            SelectedRule = ((EventRule)cloned).SelectedRule;
            var value = ((EventRule)cloned).SelectedEventValue;
            if (value == null)
            {
                // The setter ignores null, so an empty choice is restored on the fields directly.
                EventValueCollection?.ForEach(d => d.IsSelected = false);
                _selectedEventValue = null;
                _selectedEventVm = null;
                RaisePropertyChanged(nameof(SelectedEventVm));
                RaisePropertyChanged(nameof(SelectedEventValue));
            }
            else
            {
                // A non-null value goes through the setter, which also ticks its item.
                SelectedEventValue = value;
            }
        }
        internal override void Reset()
        {
            base.Reset();
            // Both setters ignore null, so the choice is cleared on the fields, and only
            // SelectedEventVm is announced.
            _selectedEventValue = null;
            _selectedEventVm = null;
            RaisePropertyChanged(nameof(SelectedEventVm));
        }
        internal override bool Validate(BaseRule selectedRule)
        {
            if (selectedRule is EventRule eventRule)
            {
                // Matches on the selected label. A missing choice never matches.
                return SelectedEventValue?.Equals(eventRule.SelectedEventValue) ?? false;
            }
            return false;
        }
        internal override string[] GetState()
        {
            // The third entry is the fixed key for the chosen label, for example "DoorOpen" rather
            // than its translation.
            return new string[] { nameof(RuleTypes.SubEventType),
                                  ((SelectedRule != null && SelectedRule.Equals(SubRules[0])) ? "Equal" : "NotEqual"),
                                  GetKey(SelectedEventValue)
            };
        }

        private string GetKey(string selectedEventValue)
        {
            // A value not found among the labels is passed through unchanged.
            if (dictionary.TryGetValue(selectedEventValue, out string key)) return key;
            return selectedEventValue;
        }

        /// <summary>
        /// Creating a dic cos the key need to be passed along and searched in backend 
        /// so what need to be displayed to the equipment CardData is not the same.
        /// E.g subeventtype =door open so endpoint will receive door open as a word and send to equipment its part of the data
        /// I put this keys into a list cos this is irrelavent of localisation it will not be affected
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSubeventTypes()
        {
            // Each entry maps a translated label to its fixed key, so the key list stays the same
            // in every language.
            return new Dictionary<string, string>()
            {
                { _localeService.GetLocaleString("DoorUnlocked"), "DoorUnlocked" },
                { _localeService.GetLocaleString("DoorClosed"), "DoorClosed" },
                { _localeService.GetLocaleString("DoorLocked"), "DoorLocked" },
                { _localeService.GetLocaleString("DoorHeldOpen"), "DoorHeldOpen" },
                { _localeService.GetLocaleString("DoorOpen"), "DoorOpen" },
                { _localeService.GetLocaleString("DoorForcedOpen"), "DoorForcedOpen" },
                 { _localeService.GetLocaleString("DoorModeOverrideDisabled"), "DoorModeOverrideDisabled" },
                 { _localeService.GetLocaleString("DoorModeOverrideEnabled"), "DoorModeOverrideEnabled" },
                 { _localeService.GetLocaleString("DoorModeOverrideEnabledWithAutoResume"), "DoorModeOverrideEnabledWithAutoResume" },
                 { _localeService.GetLocaleString("ReaderWrongTimeZone"), "ReaderWrongTimeZone" },
                 { _localeService.GetLocaleString("ReaderNoPrivilege"), "ReaderNoPrivilege" },
                 { _localeService.GetLocaleString("ReaderCardInvalid"), "ReaderCardInvalid" },
                 { _localeService.GetLocaleString("ReaderCardValid"), "ReaderCardValid" },
                 { _localeService.GetLocaleString("ReaderCardStartWorkingDateInvalid"), "ReaderCardStartWorkingDateInvalid" },
                 { _localeService.GetLocaleString("ReaderCardLastWorkingDateInvalid"), "ReaderCardLastWorkingDateInvalid" },
                 { _localeService.GetLocaleString("ReaderCardExpectPin"), "ReaderCardExpectPin" },
                 { _localeService.GetLocaleString("ReaderCardPinValid"), "ReaderCardPinValid" },
                 { _localeService.GetLocaleString("ReaderCardMaster"), "ReaderCardMaster" },
                 { _localeService.GetLocaleString("ReaderPinIncorrect"), "ReaderPinIncorrect" },
                 { _localeService.GetLocaleString("ReaderSecurityLevelInvalid"), "ReaderSecurityLevelInvalid" },
                 { _localeService.GetLocaleString("DebugReaderUnknownCardFormat"), "DebugReaderUnknownCardFormat" },
                 { _localeService.GetLocaleString("ReaderApbViolatedNotAllowed"), "ReaderApbViolatedNotAllowed" },
                 { _localeService.GetLocaleString("ReaderApbViolatedButAllowed"), "ReaderApbViolatedButAllowed" },
            };
        }
    }
}

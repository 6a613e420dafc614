/*
 * Filter rule with a choice of sub-rules and a free text value. Its dictionary maps each sub-rule
 * label shown in the UI to the key written out by GetState, and GetValue looks up a label from its
 * key. Reset, Restore and Validate let callers clear, copy back or compare the chosen value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dravavik.Search.ViewModels
{
    public class LPRRule : BaseRule
    {
        /// <summary>
        /// Keys are labels shown in the UI; values are the keys used in the saved state.
        /// </summary>
        private Dictionary<string, string> dictionary { get; set; }

        public string SubEventType { get; set; }
        public bool IsSpinnerEnabled { get; set; } = false;

        public LPRRule(string displayText,
            string subEventType,
            string placeHolder,
            Dictionary<string, string> subRules,
            bool isSpinnerEnabled = false)
        {
            DisplayText = displayText;
            SubEventType = subEventType;
            dictionary = subRules;
            SubRules = dictionary.Keys.ToList();
            // The first label is selected by default, so subRules must hold at least one entry or
            // this index throws.
            SelectedRule = SubRules[0];
            PlaceHolder = placeHolder;
            IsSpinnerEnabled = isSpinnerEnabled;
        }

        private string _selectedValue;
        public string SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                // Null is ignored here, so Reset clears the field directly instead of going
                // through this setter.
                if (value == null)
                    return;
                SetProperty(ref _selectedValue, value);
            }
        }

        internal override bool IsValid()
        {
            return !string.IsNullOrEmpty(SelectedValue);
        }

        internal override void Restore(BaseRule cloned)
        {
            // Throws InvalidCastException if given any rule other than an LPRRule.
            SelectedRule = ((LPRRule)cloned).SelectedRule;
            SetProperty(ref _selectedValue, ((LPRRule)cloned).SelectedValue, nameof(SelectedValue));
        }

        internal override void Reset()
        {
            base.Reset();
            RaisePropertyChanged("SelectedRuleOperation");
            // Cleared without a change notification, after the base reset and the operation
            // notification.
            _selectedValue = null;
        }

        internal override bool Validate(BaseRule selectedRule)
        {
            if (selectedRule is not LPRRule lprRule)
                return false;

            // Ordinal, case-sensitive match; an unset value never matches.
            return SelectedValue?.Equals(lprRule.SelectedValue) ?? false;
        }

        internal override string[] GetState()
        {
            var selectedRule = GetKey(SelectedRule);
            // Three parts, for example subEventType "plate", label "Equals" mapped to "eq", and
            // value "ABC" give ["plate", "eq", "ABC"].
            return [SubEventType, selectedRule, SelectedValue];
        }

        private string GetKey(string selectedEventValue)
        {
            if (dictionary.TryGetValue(selectedEventValue, out string value))
                return value;
            // A label not found in the dictionary is returned as it is.
            return selectedEventValue;
        }
        
        public string GetValue(string value)
        {
            // Finds the label whose key equals value, and returns null when none matches.
            return dictionary.FirstOrDefault(x => x.Value == value).Key;
        }
    }
}

/*
 * Free-text rule with a single "contains" operator. It is valid once the text is non-blank and
 * exports the operator and the text as its state.
 */
using System.Collections.Generic;
using Dravavik.Common.Contracts;

namespace Dravavik.Search.ViewModels
{
    public class MessageRule : BaseRule
    {
        #region Fields
        private string _messageValue = null;
        #endregion Fields

        #region Properties
        public string MessageValue
        { 
            get => _messageValue; 
            set
            {
                // Null is ignored, so Restore from a rule with no text keeps the current text, and
                // Reset clears the field directly.
                if (value == null) return;
                SetProperty(ref _messageValue, value);
            }
        }
        #endregion Properties
        public MessageRule(ILocaleService _localeService)
        {
            DisplayText = _localeService.GetLocaleString("vax-message");
            SubRules = new List<string>() 
            {  
                _localeService.GetLocaleString("contains")
            };

            SelectedRule = SubRules[0];
        }

        internal override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(_messageValue);
        }
        internal override void Restore(BaseRule cloned)
        {
            SelectedRule = ((MessageRule)cloned).SelectedRule;
            // The cast throws if the other rule is not a MessageRule.
            MessageValue = ((MessageRule)cloned).MessageValue;
        }
        internal override void Reset()
        {
            base.Reset();
            _messageValue = null;
        }
        internal override bool Validate(BaseRule selectedRule)
        {
            if(selectedRule is MessageRule messageRule)
            {
                // Exact, case-sensitive text comparison. A missing text never matches.
                return MessageValue?.Equals(messageRule.MessageValue) ?? false;
            }
            return false;
        }
        internal override string[] GetState()
        {
            // The operator is the fixed word "Contains", whatever the localized sub-rule text.
            return new string[] { nameof(RuleTypes.Message), "Contains", MessageValue };
        }
    }
}

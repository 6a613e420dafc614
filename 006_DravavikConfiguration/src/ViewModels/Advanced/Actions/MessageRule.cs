/*
 * Defines a configuration rule that matches message text through a single localized "contains"
 * sub-rule. It is valid only when text is set, and it compares equal to another rule only on
 * matching text. Its state is a fixed five-element array.
 */
using System;
using Dravavik.Common.Contracts;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public class MessageRule : BaseRule
    {
        private string _messageValue;
        public string MessageValue
        {
            get => _messageValue;
            // Null assignments are ignored and the old text is kept, so Reset writes the field
            // directly to clear it.
            set
            {
                if (value == null)
                    return;
                SetProperty(ref _messageValue, value);
            }
        }

        public MessageRule(ILocaleService localeService)
        {
            DisplayText = localeService.GetLocaleString("vax-message");
            SubRules = [localeService.GetLocaleString("contains")];
            SelectedRule = SubRules[0];
        }

        internal override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(MessageValue);
        }
        internal override void Restore(BaseRule cloned)
        {
            SelectedRule = ((MessageRule)cloned).SelectedRule;
            MessageValue = ((MessageRule)cloned).MessageValue;
        }
        internal override void Reset()
        {
            base.Reset();
            _messageValue = null;
        }
        internal override bool Validate(BaseRule selectedRule)
        {
            if (selectedRule is not MessageRule rule)
                return false;
            // Ordinal, case-sensitive comparison; a null value on this rule always yields false.
            return MessageValue?.Equals(rule.MessageValue) ?? false;
        }
        internal override string[] GetState()
        {
            // The message text appears twice, each time after a "Contains" label.
            return ["Message", "Contains", MessageValue, "Contains", MessageValue];
        }
    }
}

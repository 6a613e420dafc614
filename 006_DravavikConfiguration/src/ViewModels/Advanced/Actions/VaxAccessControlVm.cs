/*
 * Builds and edits the criteria rows for VAX access control. Each row is a RuleWrapperVm offering
 * event, message and card holder rules, and GetCriteria can prefill one from a saved filter
 * condition. Adding a row, removing a row and any validation change in a row all execute
 * SaveCommand and raise HasValidItem.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public class VaxAccessControlVm : ConfigAccessControlVm
    {
        public VaxAccessControlVm()
        {
            AddCriteriaCommand = new DelegateCommand(ExecuteAddCriteriaCommand);
            RemoveCriteriaCommand = new DelegateCommand<RuleWrapperVm>(ExecuteRemoveCriteriaCommand);
            // The default row is built without a condition, so it starts with nothing selected.
            DefaultRuleWrapperVm = GetCriteria();
        }

        private void ExecuteAddCriteriaCommand()
        {
            if(RuleWrapperVmCollection.Count == 0)
            {
                // The first row added to an empty collection switches the combination to AND.
                IsAnd = true;
            }
            RuleWrapperVmCollection.Add(GetCriteria());
            SaveCommand?.Execute();
            RaisePropertyChanged("HasValidItem");
        }

        private void ExecuteRemoveCriteriaCommand(RuleWrapperVm ruleWrapperVm)
        {
            // The default row is never removed, only reset. Other rows are unhooked before removal
            // so that they stop triggering saves.
            if (DefaultRuleWrapperVm == ruleWrapperVm)
            {
                DefaultRuleWrapperVm.Reset();
            }
            else
            {
                ruleWrapperVm.ValidationChanged -= RuleWrapperVm_ValidationChanged;
                RuleWrapperVmCollection.Remove(ruleWrapperVm);
            }
            SaveCommand?.Execute();
            RaisePropertyChanged("HasValidItem");
        }

        private void RuleWrapperVm_ValidationChanged()
        {
            SaveCommand?.Execute();
            RaisePropertyChanged("HasValidItem");
        }


        public override RuleWrapperVm GetCriteria(AdvancedFilterConditions advancedFilterConditions = null)
        {
            // New rule instances are made on each call, so rows never share rule state.
            var rules = new List<BaseRule>();
            BaseRule defaultRule = null;
            EventRule eventRule = new EventRule(_localeService);
            MessageRule messageRule = new MessageRule(_localeService);
            CardHolderRule cardHolderRule = new CardHolderRule(_localeService, VaxPartnerUsers);
            if (advancedFilterConditions != null)
            {
                switch (advancedFilterConditions.ConditionOn)
                {
                    case "SubEventType":
                        // Equal picks the first sub-rule and NotEqual the second. Any other
                        // operator leaves the sub-rule as the rule built it.
                        switch (advancedFilterConditions.Operator)
                        {
                            case Operator.Equal:
                                eventRule.SelectedRule = eventRule.SubRules[0];
                                break;
                            case Operator.NotEqual:
                                eventRule.SelectedRule = eventRule.SubRules[1];
                                break;
                        }
                        // The stored value is used as a locale key, and the localized string
                        // becomes the selected event.
                        eventRule.SelectedEventValue = _localeService.GetLocaleString(advancedFilterConditions.Value);
                        defaultRule = eventRule;
                        break;

                    case "Message":
                        // A message condition always uses the first sub-rule and takes the value
                        // as it is.
                        messageRule.SelectedRule = messageRule.SubRules[0];
                        messageRule.MessageValue = advancedFilterConditions.Value;
                        defaultRule = messageRule;
                        break;

                    case "UserId":
                        switch (advancedFilterConditions.Operator)
                        {
                            case Operator.Equal:
                                cardHolderRule.SelectedRule = cardHolderRule.SubRules[0];
                                break;
                            case Operator.NotEqual:
                                cardHolderRule.SelectedRule = cardHolderRule.SubRules[1];
                                break;
                        }        

                        // The partner user whose Id, as a string, equals the stored value is
                        // ticked. If none matches, nothing is ticked.
                        cardHolderRule.VaxPartnerUserCollection
                        ?.Where(d => d.Item.Id.ToString().Equals(advancedFilterConditions.Value))
                        .FirstOrDefault()?.IsSelected = true;
                        defaultRule = cardHolderRule;
                        break;
                }
            }

            // All three rules are offered in this fixed order, whichever one was prefilled.
            rules.Add(eventRule);
            rules.Add(messageRule);
            rules.Add(cardHolderRule);

            var ruleWrapper = new RuleWrapperVm(rules);

            if (defaultRule != null)
            {
                // The setter marks the rule selected and copies its text to SelectedText. An
                // unknown or missing condition leaves the row reset instead.
                ruleWrapper.SelectedRule = defaultRule;
            }
            else
            {
                ruleWrapper.Reset();
            }
            ruleWrapper.DefaultRuleOperations = eventRule.RuleOperations;
            // Hooking here makes every row, including the default one, save on each validation
            // change.
            ruleWrapper.ValidationChanged += RuleWrapperVm_ValidationChanged;
            return ruleWrapper;
        }
    }
}

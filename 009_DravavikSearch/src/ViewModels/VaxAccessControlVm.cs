/*
 * Builds and manages the filter criteria for access-control searches. Each criterion is a
 * RuleWrapperVm that holds an event rule, a message rule and a cardholder rule, made by
 * GetCriteria either blank or filled in from a saved AdvancedFilterConditions. The constructor
 * wires the add and remove commands and builds a default criterion, which is reset instead of
 * being removed. After each add, remove or validation change, the save command's can-execute state
 * and HasValidItem are raised again so bound controls re-evaluate.
 */
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Search;

namespace Dravavik.Search.ViewModels;

public class VaxAccessControlVm : AccessControlVm
{
    public VaxAccessControlVm(ILocaleService _localeService) : base(_localeService)
    {
        AddCriteriaCommand = new DelegateCommand(ExecuteAddCriteriaCommand);
        RemoveCriteriaCommand = new DelegateCommand<RuleWrapperVm>(ExecuteRemoveCriteriaCommand);
        DefaultRuleWrapperVm = GetCriteria(null, true);
    }

    private void ExecuteAddCriteriaCommand()
    {
        // When the collection is empty before this add, IsAnd is forced to true.
        if (RuleWrapperVmCollection.Count == 0)
        {
            //for only one AND always
            IsAnd = true;
        }

        RuleWrapperVmCollection.Add(GetCriteria(null, false));
        SaveCommand?.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(HasValidItem));
    }

    /// <summary>
    /// The default criterion is never taken out of use; it is only cleared. Other criteria are
    /// unsubscribed first so a removed item no longer triggers refreshes.
    /// </summary>
    private void ExecuteRemoveCriteriaCommand(RuleWrapperVm ruleWrapperVm)
    {
        if (DefaultRuleWrapperVm == ruleWrapperVm)
        {
            DefaultRuleWrapperVm.Reset();
        }
        else
        {
            ruleWrapperVm.ValidationChanged -= RuleWrapperVm_ValidationChanged;
            RuleWrapperVmCollection.Remove(ruleWrapperVm);
        }

        SaveCommand?.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(HasValidItem));
    }

    private void RuleWrapperVm_ValidationChanged()
    {
        SaveCommand?.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(HasValidItem));
    }

    /// <summary>
    /// Traced example: ConditionOn "UserId", Operator NotEqual, Value "42" selects SubRules[1],
    /// marks the partner user whose Id string equals "42", and makes the cardholder rule the
    /// wrapper's selection. A null condition, or a ConditionOn not matched below, leaves baseRule
    /// null, so the wrapper is reset.
    /// </summary>
    public override RuleWrapperVm GetCriteria(AdvancedFilterConditions advancedFilterConditions, bool isDefault)
    {
        var ruleManagerVmCollection = new List<BaseRule>();

        BaseRule? baseRule = null;

        var eventRule = new EventRule(_localeService);
        var messageRule = new MessageRule(_localeService);
        var accessControlRule = new CardHolderRule(_localeService, VaxPartnerUsers);

        if (advancedFilterConditions is not null)
        {
            switch (advancedFilterConditions.ConditionOn)
            {
                case "SubEventType":
                    // An operator other than Equal or NotEqual leaves the rule's SelectedRule as
                    // constructed.
                    if (advancedFilterConditions.Operator == Operator.Equal)
                        eventRule.SelectedRule = eventRule.SubRules[0];
                    else if (advancedFilterConditions.Operator == Operator.NotEqual)
                        eventRule.SelectedRule = eventRule.SubRules[1];

                    // The stored value is passed through the locale service before it is shown as
                    // the event value.
                    eventRule.SelectedEventValue = _localeService.GetLocaleString(advancedFilterConditions.Value);
                    baseRule = eventRule;
                    break;
                case "Message":
                    messageRule.SelectedRule = messageRule.SubRules[0];
                    messageRule.MessageValue = advancedFilterConditions.Value;
                    baseRule = messageRule;
                    break;
                case "UserId":
                    if (advancedFilterConditions.Operator == Operator.Equal)
                        accessControlRule.SelectedRule = accessControlRule.SubRules[0];
                    else if (advancedFilterConditions.Operator == Operator.NotEqual)
                        accessControlRule.SelectedRule = accessControlRule.SubRules[1];

                    var result = accessControlRule.VaxPartnerUserCollection?.FirstOrDefault(d =>
                                     d.Item.Id.ToString().Equals(advancedFilterConditions.Value));
                    if (result is not null)
                        result.IsSelected = true;

                    baseRule = accessControlRule;
                    break;
            }
        }

        ruleManagerVmCollection.Add(eventRule);
        ruleManagerVmCollection.Add(messageRule);
        ruleManagerVmCollection.Add(accessControlRule);

        // Default criteria get no remove command.
        var ruleWrapperVm = new RuleWrapperVm(ruleManagerVmCollection)
        {
            RemoveCriteriaCommand = isDefault ? null : RemoveCriteriaCommand
        };

        if (baseRule is not null)
        {
            ruleWrapperVm.SelectedRule = baseRule;
        }
        else
        {
            ruleWrapperVm.Reset();
        }

        //copy only for default , first baseRule is always event rule here
        ruleWrapperVm.DefaultRuleOperations = eventRule.RuleOperations;
        // Every wrapper made here is subscribed, which ExecuteRemoveCriteriaCommand undoes for
        // non-default ones.
        ruleWrapperVm.ValidationChanged += RuleWrapperVm_ValidationChanged;
        return ruleWrapperVm;
    }
}

/*
 * Base for a rule whose sub-rule options are shown as check boxes. Setting SubRules rebuilds
 * RuleOperations, and SelectedRule and SelectedRuleOperation keep each other in step so that only
 * the chosen option stays checked. The virtual hooks for validity, comparison, state, cloning and
 * restoring are overridden by concrete rules; here IsValid returns false, Validate true and
 * GetState null. Reset goes back to the first sub rule with nothing marked as chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class BaseRule: LocaleVm
{
    public string DisplayText { get; set; }
    public string PlaceHolder { get; set; }
    private List<string> _subRules;
    private string _selectedRule;
    private List<SelectableVm<string>> _ruleOperations = [];
    private SelectableVm<string> _selectedRuleOperation;
    private bool _isRuleSelected;

    public List<string> SubRules
    {
        get => _subRules;
        set
        {
            SetProperty(ref _subRules, value);
            // A null list leaves the old operations in place. Otherwise the same list instance is
            // refilled, so the explicit RuleOperations notification is what tells bindings it
            // changed.
            if (_subRules == null) return;
            _ruleOperations.Clear();
            _subRules.ForEach(d=> _ruleOperations.Add(new SelectableVm<string>(d)));
            RaisePropertyChanged(nameof(RuleOperations));
        }
    }

    public string SelectedRule
    {
        get => _selectedRule; 
        set
        {
            // Null is ignored. Every box is cleared first, then the operation whose Item equals
            // the value is looked up and checked; First throws if the value is not among SubRules.
            if (value == null) return;
            //Reset CheckBoxes
            RuleOperations?.ForEach(d => d.IsSelected = false);
            SetProperty(ref _selectedRule, value);
            if (_selectedRuleOperation?.Item != value)
            {
                SelectedRuleOperation = RuleOperations?.First(d => d.Item.Equals(_selectedRule));
            }
            if (SelectedRuleOperation != null)
            {
                SelectedRuleOperation.IsSelected = true;
            }
        }
    }

    public List<SelectableVm<string>> RuleOperations
    {
        get => _ruleOperations;
        set => SetProperty(ref _ruleOperations, value);
    }

    public SelectableVm<string> SelectedRuleOperation
    {
        get => _selectedRuleOperation;
        set
        {
            if (value == null) return;
            if (_selectedRuleOperation != null)
            {
                _selectedRuleOperation.IsSelected = false;    
            }
            SetProperty(ref _selectedRuleOperation, value);
            _selectedRuleOperation.IsSelected = true;
            // This ends the round trip: the SelectedRule setter finds that _selectedRuleOperation
            // already holds this item and only rechecks it, so the two setters do not call each
            // other again.
            SelectedRule = value.Item; //Update selected rule on chaning the check box.
        }
    }
    public bool IsRuleSelected
    {
        get => _isRuleSelected;
        set => SetProperty(ref _isRuleSelected, value);
    }

    internal virtual bool IsValid()
    {
        return false;
    }

    public BaseRule(){}

    
    internal virtual void Restore(BaseRule cloned){}
    internal virtual BaseRule Clone()
    {
        // A shallow copy: the clone shares the SubRules and RuleOperations lists with this rule.
        return (BaseRule)MemberwiseClone();
    }

    internal virtual bool Validate(BaseRule selectedRule)
    {
        return true;
    }

    internal virtual string[] GetState()
    {
        return null;
    }

    internal virtual void UpdateData(BaseRule selectedRule)
    {
        
    }

    internal virtual void Reset()
    {
        // Cleared directly so that the SelectedRule setter looks the operation up again for the
        // first sub rule. With SubRules null, that setter ignores the null and the old rule stays.
        _selectedRuleOperation = null;
        SelectedRule = SubRules?.FirstOrDefault();
        IsRuleSelected = false;
    }
}

/*
 * Base view model for a search rule. It holds a list of operator strings (SubRules), mirrored as
 * selectable items (RuleOperations). The selected string and the selected item are kept in step
 * through setters that call each other. Virtual hooks for validity, clone and restore, comparison,
 * state export, merging and reset are overridden by the concrete rules. The defaults are: IsValid
 * false, Validate true, GetState null, and Clone a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Mvvm;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels
{
    public class BaseRule : LocaleVm
    {
        #region Fields
        private List<string> _subRules;
        private List<SelectableVm<string>> _ruleOperations = new List<SelectableVm<string>>();
        private string _selectedRule = null;
        private SelectableVm<string> _selectedRuleOperation = null;
        private bool _isRuleSelected = false;
        #endregion Fields

        #region Properties
        public string DisplayText { get; set; }
        public string PlaceHolder { get; set; }

        /// <summary>
        /// Assigning a non-null list rebuilds the items in place in the same list object and
        /// announces RuleOperations. Assigning null keeps the old items.
        /// </summary>
        public List<string> SubRules { get => _subRules;
            set {
                SetProperty(ref _subRules, value);
                if (_subRules != null)
                {
                    _ruleOperations.Clear();
                    _subRules.ForEach(d => _ruleOperations.Add(new SelectableVm<string>(d)));
                    RaisePropertyChanged(nameof(RuleOperations));
                }
            }
        }

        public string SelectedRule
        {
            get => _selectedRule;
            set
            {
                if (value == null) return;

                // Clears every flag first, so only the item matched below ends up ticked.
                RuleOperations?.ForEach(d => d.IsSelected = false);

                SetProperty(ref _selectedRule, value);

                // Guards against endless recursion, because the SelectedRuleOperation setter
                // assigns SelectedRule back. On that re-entry the item already matches, so no
                // second lookup runs. First throws when the value matches no operation.
                if (_selectedRuleOperation?.Item != value)
                    SelectedRuleOperation = RuleOperations.First(d => d.Item.Equals(_selectedRule));
                    
                SelectedRuleOperation.IsSelected = true;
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
                // Null is ignored, so a selection can't be cleared through this setter.
                if (value == null) return;

                if (_selectedRuleOperation != null)
                {
                    _selectedRuleOperation.IsSelected = false;
                }
                SetProperty(ref _selectedRuleOperation, value);
                _selectedRuleOperation.IsSelected = true;

                // Pushes the item's text back to SelectedRule, which re-runs the flag clearing and
                // re-ticks this item.
                SelectedRule = value.Item;
            }
        }

        public bool IsRuleSelected
        {
            get => _isRuleSelected;
            set => SetProperty(ref _isRuleSelected, value);
        }
        #endregion Properties

        internal virtual bool IsValid()
        {
            return false;
        }
        internal virtual void Restore(BaseRule cloned)
        {

        }
        internal virtual BaseRule Clone()
        {
            // Shallow copy: the clone shares SubRules and the RuleOperations list with the
            // original.
            return (BaseRule)this.MemberwiseClone();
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
            // The field is cleared first so the SelectedRule setter's guard fails and looks the
            // first operator up again. With no SubRules, FirstOrDefault gives null and the setter
            // leaves the rule unchanged.
            _selectedRuleOperation = null;
            SelectedRule = SubRules?.FirstOrDefault();
            IsRuleSelected = false;
        }
    }
}

/*
 * Wraps a list of BaseRule choices for one criterion row. It exposes them through a text-filtered
 * collection view and tracks the selected rule, with its display text shown as SelectedText. It
 * raises ValidationChanged whenever SelectedText is set or any rule raises PropertyChanged.
 * GetState turns the selected rule's state array into search filter conditions. Clone deep-copies
 * the rules and carries the selection across by display text.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    public class RuleWrapperVm : LocaleVm
    {
        public event Action ValidationChanged;
        public bool IsLpr { get; set; }

        /// <summary>
        /// Starts empty rather than null because Filter calls Trim on it, so a null value would
        /// throw once the view refreshes.
        /// </summary>
        private string _filterText = string.Empty;

        public RuleWrapperVm(List<BaseRule> rules)
        {
            RuleCollection = new ObservableCollection<BaseRule>(rules);
        }

        private DelegateCommand _clearEventFilterCommand;
        public DelegateCommand ClearEventFilterTextCommand =>
                _clearEventFilterCommand ?? (_clearEventFilterCommand = new DelegateCommand(() =>
                {
                    FilterText = string.Empty;
                }));

        public string FilterText
        {
            get => _filterText;
            // Refreshing makes the view run Filter again on every rule against the new text.
            set => SetProperty(ref _filterText, value, () =>
            {
                RuleCollectionView?.Refresh();
            });
        }

        ICollectionView _ruleCollectionView;
        public ICollectionView RuleCollectionView
        {
            get => _ruleCollectionView;
            set => SetProperty(ref _ruleCollectionView, value);
        }

        string _selectedText;
        public string SelectedText
        {
            // When no text has been set, or Reset has set it to null, this falls back to the
            // localized prompt.
            get => _selectedText ?? _localeService.GetLocaleString(ResourceKeys.SelectAnParameter);
            set
            {
                SetProperty(ref _selectedText, value);
                // Raised on every set, even when the value is unchanged, so listeners recheck
                // validity after each selection.
                ValidationChanged?.Invoke();
            }
        }

        private ObservableCollection<BaseRule> _ruleCollection;
        public ObservableCollection<BaseRule> RuleCollection 
        { 
            get => _ruleCollection;
            set
            {
                // Each rule's PropertyChanged is hooked so that edits inside any rule raise
                // ValidationChanged. The default view is then fetched and given Filter, so the
                // view must be rebuilt whenever the collection is replaced.
                SetProperty(ref _ruleCollection, value);
                _ruleCollection?.ToList().ForEach(v => 
                {
                    v.PropertyChanged += V_PropertyChanged;
                });
                RuleCollectionView = CollectionViewSource
                          .GetDefaultView(_ruleCollection);
                RuleCollectionView.Filter = Filter;
            }
        }

        bool Filter(object obj)
        {
            // Blank or whitespace text shows every rule. Otherwise a rule is kept when its
            // DisplayText contains the trimmed text, ignoring case. For example, " mes " becomes
            // "mes", which matches "Message". Items that are not BaseRule are hidden.
            if (!string.IsNullOrEmpty(FilterText.Trim()))
            {
                BaseRule profile = obj as BaseRule;
                return (profile != null && profile.DisplayText.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase));
            }
            return true;
        }

        public BaseRule DefaultRule { get; set; }

        private BaseRule _selectedRule;
        public BaseRule SelectedRule
        {
            get => _selectedRule;
            set
            {
                // A null value is ignored, so the view dropping its selection never clears the
                // rule. Clearing is done through Reset instead.
                if (value == null) return;
                // The outgoing rule is reset before the swap so that it does not keep its selected
                // state.
                if (_selectedRule != null) _selectedRule.Reset();
                SetProperty(ref _selectedRule, value);
                if (_selectedRule != null)
                {
                    _selectedRule.IsRuleSelected = true;
                    // Assigning SelectedText also raises ValidationChanged.
                    SelectedText = _selectedRule.DisplayText;
                };
            }
        }

        private List<SelectableVm<string>> _ruleOperations = null;
        public List<SelectableVm<string>> DefaultRuleOperations
        {
            get => _ruleOperations;
            set => SetProperty(ref _ruleOperations, value);
        }

        internal RuleWrapperVm Clone()
        {
            // MemberwiseClone copies every field shallowly, including the ValidationChanged
            // delegate, so the clone starts with the same subscribers. Only the rule collection is
            // then replaced with per-rule clones, which the setter hooks and wraps in a fresh
            // view.
            RuleWrapperVm result = (RuleWrapperVm)MemberwiseClone();
            var clonedRules = new ObservableCollection<BaseRule>();
            for (int i = 0; i < RuleCollection.Count; i++)
            {
                clonedRules.Add(RuleCollection[i].Clone());
            }
            result.RuleCollection = clonedRules;
            if (SelectedRule != null)
            {
                // The selection is matched by DisplayText and assigned to the field directly,
                // which bypasses the setter's reset and marking. Restore then copies the original
                // rule's state into the matched clone.
                result._selectedRule = result.RuleCollection.FirstOrDefault(d => d.DisplayText.Equals(SelectedRule.DisplayText));
                result._selectedRule?.Restore(SelectedRule);
                RaisePropertyChanged(nameof(SelectedRule));
            }

            return result;
        }

        private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidationChanged?.Invoke();
        }

        public void Reset()
        {           
            // The fields are cleared directly because the SelectedRule setter ignores null.
            // Setting SelectedText to null brings back the prompt and raises ValidationChanged.
            if (_selectedRule != null) _selectedRule.Reset();
            _selectedRule = null;
            SelectedText = null;
            RaisePropertyChanged(nameof(SelectedRule));
            RaisePropertyChanged(nameof(RuleCollection));
        }

        /// <summary>
        /// Returns false when no rule is selected.
        /// </summary>
        internal bool IsValid() => SelectedRule?.IsValid() ?? false;

        internal void Restore(RuleWrapperVm ruleWrapperVm)
        {
            // Does nothing when this wrapper has no selection.
            SelectedRule?.Restore(ruleWrapperVm.SelectedRule);
        }

        /// <summary>
        /// The state array is read as: index 0 is the field, 1 is the operator name, 2 is the value
        /// or comma-separated values, and 3 and 4 are display texts. With no selection the list is
        /// empty. An array shorter than five items gives a single condition that only has defaults.
        /// </summary>
        internal List<Dravavik.Common.Models.Search.AdvancedFilterConditions> GetState()
        {
            var list = new List<Dravavik.Common.Models.Search.AdvancedFilterConditions>();
            var filter = new Dravavik.Common.Models.Search.AdvancedFilterConditions();

            if (SelectedRule != null)
            {
                var condition = SelectedRule.GetState();
                if (condition?.Length > 4)
                {
                    filter.ConditionOn = (condition[0]);
                    // Any operator name containing "Contains" maps to Operator.Contains. Other
                    // names must parse exactly as an Operator member, or Enum.Parse throws.
                    filter.Operator = condition[1].Contains("Contains") ? Operator.Contains : Enum.Parse<Operator>(condition[1]);
                    filter.NameDisplayText = SelectedRule.DisplayText;
                    filter.SelectedRuleDisplayText = condition[3];
                    filter.SelectedValueDisplayText = condition[4];
                    if (!condition[2].Contains(","))
                    {
                        filter.Value = condition[2];
                        list.Add(filter);
                    }
                    else
                    {
                        // A value of "a,b" becomes two conditions with Value "a" and "b" that
                        // share every other field.
                        foreach (var c in condition[2].Split(","))
                        {
                            var sFilter = new Dravavik.Common.Models.Search.AdvancedFilterConditions()
                            {
                                ConditionOn = filter.ConditionOn,
                                Operator = filter.Operator,
                                Value = c,
                                NameDisplayText = filter.NameDisplayText,
                                SelectedRuleDisplayText = filter.SelectedRuleDisplayText,
                                SelectedValueDisplayText = filter.SelectedValueDisplayText
                            };
                            list.Add(sFilter);
                        }
                    }
                }
                else
                {
                    list.Add(filter);
                }
            }
            return list;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unhooks the rules so that they no longer raise this wrapper's ValidationChanged.
            RuleCollection?.ToList().ForEach(v =>
                      {
                          v.PropertyChanged -= V_PropertyChanged;
                      });
        }
    }
}

/*
 * Holds the advanced-filter part of a search: one default rule wrapper plus a list of extra rule
 * wrappers, joined by the AND/OR flag in IsAnd. LoadState turns a saved AdvancedFilter into
 * wrappers through the overridable GetCriteria, and GetEventState turns the wrappers back into an
 * AdvancedFilter. Clone takes a snapshot that Restore later copies back and Equals compares
 * against, so edits can be kept or undone. DefaultRuleWrapperVm must be set before Clone, Restore,
 * GetEventState or a non-null VaxPartnerUsers is used, since each of them dereferences it without
 * a null check.
 */
using Prism.Events;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using Dravavik.Common.Models.Search;
using Dravavik.Common.Contracts;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dravavik.Search.ViewModels
{
    public class AccessControlVm : LocaleVm
    {
        private bool _isExpanded;
        private bool _isAnd;
        private bool _isLpr;
        private RuleWrapperVm _defaultRuleWrapperVm;
        private List<VaxPartnerUser> _vaxPartnerUsers;

        public ICommand AddCriteriaCommand { get; set; }
        public ICommand RemoveCriteriaCommand { get; set; }
        public ICommand AdvancedFilterDetailsCommand { get; set; }
        /// <summary>
        /// Starts as an empty collection, so HasValidItem, LoadState and Dispose can enumerate it
        /// before anything else is assigned.
        /// </summary>
        private ObservableCollection<RuleWrapperVm> _ruleWrapperVmCollection = new ObservableCollection<RuleWrapperVm>();
        public AccessControlVm(ILocaleService _localeService)
        {
            // The parameter has the same name as the field, so the this. prefix is what stores it
            // in the field instead of assigning the parameter to itself.
            this._localeService = _localeService;
            AdvancedFilterDetailsCommand = new DelegateCommand(AdvancedFilterDetailsCommandAction);

            SubscribeLocaleChange();
        }

        /// <summary>
        /// True when the default wrapper is valid or at least one extra wrapper is valid; a null
        /// default wrapper counts as invalid.
        /// </summary>
        public bool HasValidItem
        {
            get
            {
                if (DefaultRuleWrapperVm?.IsValid() ?? false)
                    return true;
                return RuleWrapperVmCollection.Any(d => d.IsValid());
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);
            }
        }

        public bool IsAnd
        {
            get { return _isAnd; }
            set
            {
                SetProperty(ref _isAnd, value);
            }
        }

        /// <summary>
        /// Besides storing the flag, raises changes for both wrapper properties so that bindings
        /// depending on the LPR mode read them again.
        /// </summary>
        public bool IsLpr
        {
            get { return _isLpr; }
            set
            {
                SetProperty(ref _isLpr, value);
                RaisePropertyChanged(nameof(DefaultRuleWrapperVm));
                RaisePropertyChanged(nameof(RuleWrapperVmCollection));
            }
        }
        public ObservableCollection<RuleWrapperVm> RuleWrapperVmCollection
        {
            get { return _ruleWrapperVmCollection; }
            set
            {
                SetProperty(ref _ruleWrapperVmCollection, value);
            }
        }

        public RuleWrapperVm DefaultRuleWrapperVm
        {
            get { return _defaultRuleWrapperVm; }
            set
            {
                SetProperty(ref _defaultRuleWrapperVm, value);
            }
        }

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public List<VaxPartnerUser> VaxPartnerUsers
        {
            get { return _vaxPartnerUsers; }
            set
            {
                SetProperty(ref _vaxPartnerUsers, value);
                if (value != null)
                {
                    // GetType().Equals matches CardHolderRule exactly, so a subclass in the list
                    // is not found, and only the first match receives the user list.
                    var cardHolderRule = (CardHolderRule)DefaultRuleWrapperVm.RuleCollection.Where(d => d.GetType().Equals(typeof(CardHolderRule))).FirstOrDefault();
                    if (cardHolderRule != null)
                        cardHolderRule.VaxPartnerUsers = this.VaxPartnerUsers;
                }
            }
        }
        public void AdvancedFilterDetailsCommandAction()
        {
            IsExpanded = !IsExpanded;
        }
        /// <summary>
        /// Stricter than HasValidItem: the default wrapper and every extra wrapper must be valid.
        /// With no extra wrappers the result is true when the default is valid, and a null
        /// collection gives false.
        /// </summary>
        public bool ValidateEvent()
        {
            if (DefaultRuleWrapperVm?.IsValid() ?? false)
                return !RuleWrapperVmCollection?.Any(d => !d.IsValid()) ?? false;
            return false;
        }

        /// <summary>
        /// The base returns null; a derived class builds the wrapper for one saved condition, and
        /// LoadState passes isDefault as true only for the first condition.
        /// </summary>
        public virtual RuleWrapperVm GetCriteria(AdvancedFilterConditions advancedFilterConditions, bool isDefault) => null;

        public AccessControlVm Clone()
        {
            // MemberwiseClone copies every field by reference, so the commands and the user list
            // stay shared; the two wrapper properties are then replaced with clones so that edits
            // to the copy do not reach this instance.
            var serachCriteriaClone = (AccessControlVm)this.MemberwiseClone();
            serachCriteriaClone.DefaultRuleWrapperVm = this.DefaultRuleWrapperVm.Clone();
            serachCriteriaClone.RuleWrapperVmCollection = new ObservableCollection<RuleWrapperVm>();
            RuleWrapperVmCollection.ToList().ForEach(v => serachCriteriaClone.RuleWrapperVmCollection.Add(v.Clone()));
            return serachCriteriaClone;
        }

        #region State of Search
        /// <summary>
        /// Does nothing when the criteria, its filter or the condition array is null. Conditions
        /// after the first are appended to the current collection, which is not emptied first.
        /// </summary>
        internal void LoadState(AdditionalSearchCriteria additionalSerachCriteria)
        {
            AdvancedFilter advanceFilter = additionalSerachCriteria?.AdvancedFilter;
            if (advanceFilter?.Conditions == null)
                return;

            IsAnd = advanceFilter.IsAnd;

            for (int i = 0; i < advanceFilter.Conditions.Length; i++)
            {
                if (i == 0)
                    DefaultRuleWrapperVm = GetCriteria(advanceFilter.Conditions[i], true);
                else
                {
                    var item = GetCriteria(advanceFilter.Conditions[i], false);
                    // A card-holder condition whose inner SelectedRule matches one already present
                    // is merged into that rule with UpdateData instead of becoming a new row. The
                    // default wrapper is checked first, then the first extra wrapper with the same
                    // rule type; for example, conditions [default, CH(x), CH(x)] leave one CH(x)
                    // row.
                    if (item?.SelectedRule is CardHolderRule)
                    {
                        if (DefaultRuleWrapperVm.SelectedRule is CardHolderRule && (DefaultRuleWrapperVm.SelectedRule as CardHolderRule).SelectedRule == (item.SelectedRule as CardHolderRule).SelectedRule)
                            (DefaultRuleWrapperVm.SelectedRule as CardHolderRule).UpdateData(item.SelectedRule as CardHolderRule);
                        else if (RuleWrapperVmCollection.Select(d => d.SelectedRule.GetType()).Contains(item.SelectedRule.GetType()))
                        {
                            var ruleWrapper = RuleWrapperVmCollection.First(d => d.SelectedRule.GetType() == item.SelectedRule.GetType());
                            if (ruleWrapper?.SelectedRule is CardHolderRule && (ruleWrapper.SelectedRule as CardHolderRule).SelectedRule == (item.SelectedRule as CardHolderRule).SelectedRule)
                                (ruleWrapper.SelectedRule as CardHolderRule).UpdateData(item.SelectedRule as CardHolderRule);
                            else
                                RuleWrapperVmCollection.Add(item);
                        }
                        else
                            RuleWrapperVmCollection.Add(item);
                    }    
                    else
                        RuleWrapperVmCollection.Add(item);
                }
            }  
        }
        /// <summary>
        /// Copies a snapshot taken by Clone back into this instance; a null snapshot leaves
        /// everything unchanged.
        /// </summary>
        public void Restore(AccessControlVm CloneAccessControlVm)
        {
            if (CloneAccessControlVm is null)
                return;

            this.IsAnd = CloneAccessControlVm.IsAnd;

            // The default wrapper is restored in place when both hold the same rule type and that
            // type is not LPRRule; otherwise it is replaced by a fresh clone. Two null rules count
            // as the same type.
            if (DefaultRuleWrapperVm.SelectedRule?.GetType() == CloneAccessControlVm.DefaultRuleWrapperVm.SelectedRule?.GetType() && DefaultRuleWrapperVm.SelectedRule?.GetType() != typeof(LPRRule))
                DefaultRuleWrapperVm.Restore(CloneAccessControlVm.DefaultRuleWrapperVm);
            else
                DefaultRuleWrapperVm = CloneAccessControlVm.DefaultRuleWrapperVm.Clone();
            // Items are matched by position. For example, 5 current items and 3 in the snapshot: i
            // = 0..2 are replaced by clones, then i = 3 and i = 4 each remove index 3, leaving 3
            // items.
            if (RuleWrapperVmCollection?.Count >= CloneAccessControlVm.RuleWrapperVmCollection?.Count)
            {
                int ctrlCount = RuleWrapperVmCollection.Count;
                for (int i = 0; i < ctrlCount; i++)
                {
                    if (CloneAccessControlVm.RuleWrapperVmCollection.Count > i)
                    {
                        RuleWrapperVmCollection[i] = CloneAccessControlVm.RuleWrapperVmCollection[i].Clone();
                    }
                    else
                    {
                        RuleWrapperVmCollection.RemoveAt(CloneAccessControlVm.RuleWrapperVmCollection.Count);
                    }
                }
            }
            else if (CloneAccessControlVm.RuleWrapperVmCollection?.Count > 0)
            {
                // Fewer current items than the snapshot: existing positions are replaced and the
                // rest appended, so 1 current item and 3 saved ones give one replacement and two
                // additions.
                int cloneCount = CloneAccessControlVm.RuleWrapperVmCollection.Count;
                for (int i = 0; i < cloneCount; i++)
                {
                    if (RuleWrapperVmCollection.Count > i)
                    {
                        RuleWrapperVmCollection[i] = CloneAccessControlVm.RuleWrapperVmCollection[i].Clone();
                    }
                    else
                    {
                        RuleWrapperVmCollection.Add(CloneAccessControlVm.RuleWrapperVmCollection[i].Clone());
                    }
                }
            }
            // Changes to the collection do not raise a change for HasValidItem, so it is raised
            // here by hand.
            RaisePropertyChanged(nameof(HasValidItem));
        }


        /// <summary>
        /// Returns null unless the default wrapper is valid; the extra wrappers are not checked
        /// here.
        /// </summary>
        public AdvancedFilter GetEventState()
        {
            if (!DefaultRuleWrapperVm.IsValid())
                return null;

            var asState = new AdvancedFilter
            {
                IsAnd = IsAnd
            };
            var conditions = new List<AdvancedFilterConditions>();
            // The default wrapper's conditions come first, then each extra wrapper's in list
            // order, which matches LoadState treating index 0 as the default.
            conditions.AddRange(DefaultRuleWrapperVm.GetState());

            RuleWrapperVmCollection.ToList().ForEach(v => conditions.AddRange(v.GetState()));
            asState.Conditions = conditions.ToArray();

            return asState;
        }
        #endregion

        /// <summary>
        /// A null argument counts as equal. Otherwise IsAnd, the default rule's type and its
        /// Validate result against the other default rule must all agree, and the extra wrappers
        /// must match one by one, in the same order, under RuleWrapperVmComparer.
        /// </summary>
        public bool Equals(AccessControlVm CloneAlarmQueryVm)
        {
            if (CloneAlarmQueryVm is null)
                return true;

            if (IsAnd == CloneAlarmQueryVm?.IsAnd)
            {
                if (DefaultRuleWrapperVm?.SelectedRule?.GetType() == CloneAlarmQueryVm?.DefaultRuleWrapperVm?.SelectedRule?.GetType())
                {
                    // When this default wrapper has no selected rule, the Validate step is skipped
                    // and counts as a match.
                    if (DefaultRuleWrapperVm.SelectedRule?.Validate(CloneAlarmQueryVm?.DefaultRuleWrapperVm.SelectedRule) ?? true)
                        return RuleWrapperVmCollection.SequenceEqual(CloneAlarmQueryVm.RuleWrapperVmCollection, new RuleWrapperVmComparer());
                }
            }
            return false;
        }

        public override void Dispose()
        {
            // The list is copied with ToList before each wrapper is disposed, then cleared so this
            // instance no longer holds the disposed wrappers.
            base.Dispose();
            DefaultRuleWrapperVm?.Dispose();
            RuleWrapperVmCollection.ToList().ForEach(v => v.Dispose());
            RuleWrapperVmCollection?.Clear();
        }
    }
}

/*
 * Holds an access-control filter as one default rule wrapper plus a list of further rule wrappers,
 * joined by an And/Or flag. LoadState turns saved filter conditions into wrappers through the
 * overridable GetCriteria. GetEventState turns the wrappers back into an AdvancedFilter, writing
 * the default first, so the two methods keep the same order. Clone, Restore and Equals let a
 * caller take a snapshot, roll back to it and check whether anything changed. EditEmailDialogVm,
 * in the same file, is a separate editor for email recipients, subject and message, with
 * placeholder tokens that can be inserted into the message.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{

    using Dravavik.Common.Models;
    using Dravavik.Common.UI.Helpers;

    /// <summary>
    /// Represents the base class for access control rule configuration view models.
    /// </summary>
    public class ConfigAccessControlVm : LocaleVm
    {

        /// <summary>
        /// These commands are left unassigned here; the derived constructor sets the add and remove
        /// commands.
        /// </summary>
        public ICommand AddCriteriaCommand { get; set; }
        public ICommand RemoveCriteriaCommand { get; set; }
        public ICommand AdvancedFilterDetailsCommand { get; set; }

        /// <summary>
        /// Starts as an empty collection, so HasValidItem and Clone can enumerate it before any
        /// rule is added.
        /// </summary>
        private ObservableCollection<RuleWrapperVm> _ruleWrapperVmCollection = new ObservableCollection<RuleWrapperVm>();
        /// <summary>
        /// Stays null until a derived class or LoadState assigns it; VaxPartnerUsers, Clone,
        /// Restore, GetEventState and ResetState dereference it without a null check.
        /// </summary>
        private RuleWrapperVm _defaultRuleWrapperVm;

        public ConfigAccessControlVm()
        {
            AdvancedFilterDetailsCommand = new DelegateCommand(AdvancedFilterDetailsCommandAction);
            SubscribeLocaleChange();
        }


        /// <summary>
        /// Gets a value indicating whether search button is enable or not.
        /// </summary>
        public bool HasValidItem
        {
            get
            {
                // Becomes true as soon as one wrapper is valid, unlike ValidateEvent, which needs
                // every wrapper to be valid; a valid default with an empty collection gives true.
                return DefaultRuleWrapperVm?.IsValid() == true || RuleWrapperVmCollection.Any(d => d.IsValid());
            }
        }

        bool _isExpanded;

        /// <summary>
        /// Gets or sets a value indicating whether parent border item is expanded or not.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        bool _isAnd;

        /// <summary>
        /// Gets or sets a value indicating whether search criteria is And or Or.
        /// </summary>
        public bool IsAnd
        {
            get { return _isAnd; }
            set { SetProperty(ref _isAnd, value); }
        }

        bool _isLpr;

        /// <summary>
        /// Gets or sets a value indicating whether to edit lpr rules.
        /// </summary>
        public bool IsLpr
        {
            get { return _isLpr; }
            set
            {
                // Also raises change notifications for the two rule properties, so bindings
                // re-read them after the flag flips even though their values are unchanged.
                SetProperty(ref _isLpr, value);
                RaisePropertyChanged(nameof(DefaultRuleWrapperVm));
                RaisePropertyChanged(nameof(RuleWrapperVmCollection));
            }
        }

        /// <summary>
        /// Gets or sets the collection of rules.
        /// </summary>
        public ObservableCollection<RuleWrapperVm> RuleWrapperVmCollection
        {
            get { return _ruleWrapperVmCollection; }
            set { SetProperty(ref _ruleWrapperVmCollection, value); }
        }

        /// <summary>
        /// Gets or sets the default rule.
        /// </summary>
        public RuleWrapperVm DefaultRuleWrapperVm
        {
            get { return _defaultRuleWrapperVm; }
            set { SetProperty(ref _defaultRuleWrapperVm, value); }
        }

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        private List<VaxPartnerUser> _vaxPartnerUsers;
        public List<VaxPartnerUser> VaxPartnerUsers { get { return _vaxPartnerUsers; } set { SetProperty(ref _vaxPartnerUsers, value);
                // A non-null list is passed on to the first rule in the default wrapper's
                // RuleCollection whose exact runtime type is CardHolderRule; subclasses don't
                // match, and wrappers in RuleWrapperVmCollection are not updated.
                // DefaultRuleWrapperVm must be set before a non-null list is assigned.
                if (value != null)
                {
                    var cardHoldrRule = DefaultRuleWrapperVm.RuleCollection.Where(d => d.GetType().Equals(typeof(CardHolderRule))).FirstOrDefault() as CardHolderRule;
                    if (cardHoldrRule != null)
                        cardHoldrRule.VaxPartnerUsers = VaxPartnerUsers;
                }
            } 
        }

        public void AdvancedFilterDetailsCommandAction()
        {
            // Toggles the expander for the advanced filter details.
            IsExpanded = !IsExpanded;
        }

        /// <summary>
        /// Method for validate events conditions.
        /// </summary>
        /// <returns>Boolean value, if user has all rule data filled it returns true otherwise false.</returns>
        public bool ValidateEvent()
        {
            // Stricter than HasValidItem: the default and every extra wrapper must be valid. A
            // null default or a null collection gives false, while an empty collection passes.
            return DefaultRuleWrapperVm?.IsValid() == true && RuleWrapperVmCollection?.All(d => d.IsValid()) == true;
        }


        /// <summary>
        /// Method for get criteria.
        /// </summary>
        /// <param name="advancedFilterConditions">Value of AdvanceFilterConditions.</param>
        /// <returns>The new instance of RuleWrapperVm.</returns>
        public virtual RuleWrapperVm GetCriteria(AdvancedFilterConditions advancedFilterConditions)
        {
            // Returns null here; derived classes override it to build a wrapper, prefilled when
            // conditions are given.
            return null;
        }

        public ConfigAccessControlVm Clone()
        {
            // MemberwiseClone copies all fields shallowly, so commands and other references are
            // shared. The next lines replace the default wrapper and the collection with cloned
            // wrappers, so later edits to the original don't reach the snapshot.
            var serachCriteriaClone =(ConfigAccessControlVm)MemberwiseClone();
            serachCriteriaClone.DefaultRuleWrapperVm = DefaultRuleWrapperVm.Clone();
            serachCriteriaClone.RuleWrapperVmCollection = new ObservableCollection<RuleWrapperVm>();
            RuleWrapperVmCollection.ToList().ForEach(v => { serachCriteriaClone.RuleWrapperVmCollection.Add(v.Clone()); });
            return serachCriteriaClone;
        }

        internal void LoadState(AdditionalSearchCriteria additionalSerachCriteria)
        {
            // Adds to the current collection without clearing it first; nothing happens when the
            // criteria, the filter or its conditions are null.
            var currentAdvancedFilter = additionalSerachCriteria?.AdvancedFilter;
            if (currentAdvancedFilter?.Conditions != null)
            {
                IsAnd = currentAdvancedFilter.IsAnd;
                for (int i = 0; i < currentAdvancedFilter.Conditions.Length; i++)
                {
                    if (i == 0)
                    {
                        // The first condition always becomes the default wrapper, which matches
                        // GetEventState writing the default's conditions first.
                        DefaultRuleWrapperVm = GetCriteria(currentAdvancedFilter.Conditions[i]);
                    }
                    else
                    {
                        var ruleItem = GetCriteria(currentAdvancedFilter.Conditions[i]);
                        // CardHolderRule conditions are merged where possible. For conditions [A,
                        // B, C], if B is a card-holder rule whose inner SelectedRule equals the
                        // default's, B's data is copied into the default and no new wrapper
                        // appears. Otherwise B updates the first wrapper of the same rule type
                        // that has the same inner SelectedRule, or is appended. A condition like C
                        // that is not a card-holder rule is always appended.
                        if (ruleItem?.SelectedRule is CardHolderRule)
                        {
                            if ((DefaultRuleWrapperVm.SelectedRule is CardHolderRule) && (DefaultRuleWrapperVm.SelectedRule.SelectedRule == ruleItem.SelectedRule.SelectedRule) == true)
                            {
                                DefaultRuleWrapperVm.SelectedRule.UpdateData(ruleItem.SelectedRule);
                                continue;
                            }

                            if (RuleWrapperVmCollection.Select(d => d.SelectedRule.GetType()).Contains(ruleItem.SelectedRule.GetType()))
                            {
                                // Only the first wrapper of that type is compared; later wrappers
                                // of the same type are not searched.
                                var editItem = RuleWrapperVmCollection.First(d => d.SelectedRule.GetType() == ruleItem.SelectedRule.GetType());
                                if (editItem?.SelectedRule != null && editItem.SelectedRule.SelectedRule == ruleItem.SelectedRule.SelectedRule)
                                {
                                    editItem.SelectedRule.UpdateData(ruleItem.SelectedRule);
                                }
                                else
                                {
                                    RuleWrapperVmCollection.Add(ruleItem);
                                }
                            }
                            else
                            {
                                RuleWrapperVmCollection.Add(ruleItem);
                            }
                        }
                        else
                        {
                            RuleWrapperVmCollection.Add(ruleItem);
                        }
                    }
                }
            }
        }

        public void Restore(ConfigAccessControlVm CloneAccessControlVm)
        {
            if (CloneAccessControlVm == null)
                return;

            IsAnd = CloneAccessControlVm.IsAnd;
            // When the rule type matches, the default is restored in place and keeps its existing
            // wrapper instance. LPRRule defaults, or a changed rule type, get a fresh clone of the
            // snapshot's default instead.
            if (DefaultRuleWrapperVm.SelectedRule?.GetType() == CloneAccessControlVm.DefaultRuleWrapperVm.SelectedRule?.GetType() && DefaultRuleWrapperVm.SelectedRule?.GetType() != typeof(LPRRule))
            {
                DefaultRuleWrapperVm.Restore(CloneAccessControlVm.DefaultRuleWrapperVm);
            }
            else
            {
                DefaultRuleWrapperVm = CloneAccessControlVm.DefaultRuleWrapperVm.Clone();
            }

            // Resizes the list to the snapshot's count and overwrites shared indices with clones.
            // Example: with 5 current items and 2 in the snapshot, k = 0 and 1 are replaced, then
            // k = 2, 3 and 4 each remove index 2, leaving 2 items. The bound i is fixed before the
            // loop starts, so the removals don't shorten it.
            if (RuleWrapperVmCollection?.Count >= CloneAccessControlVm.RuleWrapperVmCollection?.Count)
            {
                for (int i = RuleWrapperVmCollection.Count, k = 0; k < i; k++)
                {
                    if (CloneAccessControlVm.RuleWrapperVmCollection.Count > k)
                    {
                        RuleWrapperVmCollection[k] = CloneAccessControlVm.RuleWrapperVmCollection[k].Clone();
                    }
                    else
                    {
                        RuleWrapperVmCollection.RemoveAt(CloneAccessControlVm.RuleWrapperVmCollection.Count);
                    }
                }
            }
            else if (CloneAccessControlVm.RuleWrapperVmCollection?.Count > 0)
            {
                // Example: with 1 current item and 3 in the snapshot, index 0 is replaced and then
                // two clones are appended.
                for (int i = CloneAccessControlVm.RuleWrapperVmCollection.Count, k = 0; k < i; k++)
                {
                    if (RuleWrapperVmCollection.Count > k)
                    {
                        RuleWrapperVmCollection[k] = CloneAccessControlVm.RuleWrapperVmCollection[k].Clone();
                    }
                    else
                    {
                        RuleWrapperVmCollection.Add(CloneAccessControlVm.RuleWrapperVmCollection[k].Clone());
                    }
                }
            }
            // Validity may differ after the rollback, so the search-button binding is refreshed.
            RaisePropertyChanged(nameof(HasValidItem));
        }

        public AdvancedFilter GetEventState()
        {
            // Only the default's validity decides whether a filter is produced; the extra
            // wrappers' states are appended as they are returned.
            if (!DefaultRuleWrapperVm.IsValid())
               return null;

            var adfilter = new AdvancedFilter { IsAnd = IsAnd };
            List<AdvancedFilterConditions> conditions = new List<AdvancedFilterConditions>();
            conditions.AddRange(DefaultRuleWrapperVm.GetState());
            // Each wrapper's GetState yields a sequence, so one wrapper can add several
            // conditions. The order is the default first, then collection order.
            RuleWrapperVmCollection.ToList().ForEach(v => { conditions.AddRange(v.GetState()); });
            adfilter.Conditions = conditions.ToArray();

            return adfilter;
        }

        public bool Equals(ConfigAccessControlVm CloneAlarmQueryVm)
        {
            // A null argument counts as equal.
            if (CloneAlarmQueryVm == null)
                return true;

            if (IsAnd == CloneAlarmQueryVm?.IsAnd)
            {
                // Both default rule types must match, and the default rule's Validate must accept
                // the other's rule; when this side's SelectedRule is null, Validate is skipped and
                // the check passes.
                if (DefaultRuleWrapperVm?.SelectedRule?.GetType() == CloneAlarmQueryVm?.DefaultRuleWrapperVm?.SelectedRule?.GetType()
                    && (DefaultRuleWrapperVm.SelectedRule?.Validate(CloneAlarmQueryVm?.DefaultRuleWrapperVm.SelectedRule) ?? true))
                {
                    // Order matters here: SequenceEqual compares wrappers pairwise by index using
                    // RuleWrapperVmComparer, so the same rules in a different order are unequal.
                    return RuleWrapperVmCollection.SequenceEqual(CloneAlarmQueryVm.RuleWrapperVmCollection, new RuleWrapperVmComparer());
                }
            }
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
            DefaultRuleWrapperVm?.Dispose();
            // The default wrapper is disposed first and then reset inside ResetState.
            ResetState();
        }

        internal virtual void ResetState()
        {
            // Each extra wrapper is disposed and then the list is emptied; the default wrapper is
            // only reset, not removed.
            RuleWrapperVmCollection.ToList().ForEach(v => { v.Dispose(); });
            RuleWrapperVmCollection.Clear();
            DefaultRuleWrapperVm.Reset();
        }
    }

    /// <summary>
    /// Backs an email-style editor with three text fields, a fixed token list, and save and cancel
    /// commands supplied by the owner.
    /// </summary>
    public class EditEmailDialogVm : ChangeNotifier
    {
        private string _recipients;
        private string _subject;
        private string _message;

        public EditEmailDialogVm(bool isEmailEditor)
        {
            IsEmailEditor = isEmailEditor;
            // Each pair maps a display label to the placeholder text that gets inserted into the
            // message.
            TokenList = new List<KeyValuePair<string, string>>(4)
            {
                new KeyValuePair<string, string>("Trigger Time", "%Trigger_Time%"),
                new KeyValuePair<string, string>("Source Name", "%Source_Name%"),
                new KeyValuePair<string, string>("Rule Name", "%Rule_Name%"),
                new KeyValuePair<string, string>("Rule Remarks", "%Rule_Description%")
            };

            // The fields start empty rather than null.
            _recipients = string.Empty;
            _subject = string.Empty;
            _message = string.Empty;
        }

        public bool IsEmailEditor { get; }

        public List<KeyValuePair<string, string>> TokenList { get; }

        public string Recipients
        {
            get { return _recipients; }
            // Each text change passes SetProperty a callback that raises SaveCommand's
            // CanExecuteChanged, so the save button re-evaluates. The null check allows
            // SaveCommand to be assigned later.
            set { SetProperty(ref _recipients, value, () => { SaveCommand?.RaiseCanExecuteChanged(); }); }
        }

        public string Subject
        {
            get { return _subject; }
            set { SetProperty(ref _subject, value, () => { SaveCommand?.RaiseCanExecuteChanged(); }); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value, () => { SaveCommand?.RaiseCanExecuteChanged(); }); }
        }

        /// <summary>
        /// Assigned by the owner; the property setters only notify this command and never execute
        /// it.
        /// </summary>
        public DelegateCommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public void LoadModel(string to, string subject, string message)
        {
            // Goes through the setters, so the change notifications and the save re-check fire.
            Recipients = to;
            Subject = subject;
            Message = message;
        }

        private ICommand _addTokenEventCommand;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand AddTokenEventCommand => _addTokenEventCommand
            ?? (_addTokenEventCommand = new DelegateCommand<KeyValuePair<string, string>?>(ExecuteTokenEventCommand));

        private void ExecuteTokenEventCommand(KeyValuePair<string, string>? keyValue)
        {
            // Appends the token at the end of Message, not at a caret position; a null pair
            // appends nothing.
            Message += keyValue?.Value;
        }

        internal void Reset()
        {
            // Writes the backing fields directly, so no property change or CanExecuteChanged is
            // raised.
            _recipients = string.Empty;
            _subject = string.Empty;
            _message = string.Empty;
        }
    }
}

/*
 * Rule that matches audit entries by partner user, with an equals or not-equals operator. It wraps
 * each user in a selectable item and puts a dummy "select all" item at the head of the list. Every
 * item's IsSelected change goes through V_PropertyChanged, which keeps the dummy in step with the
 * others and rebuilds the summary texts shown in the UI. FilterText narrows the view by name but
 * keeps the dummy visible. GetState exports the operator and the comma-joined ids of the ticked
 * users.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Helpers;

namespace Dravavik.Search.ViewModels
{
    public class CardHolderRule : BaseRule
    {
        /// <summary>
        /// First entry of VaxPartnerUserCollection, labelled with ResourceKeys.Name. It is never
        /// counted as a selected user.
        /// </summary>
        private SelectableVm<VaxPartnerUser> _dummyResource;
        #region Fields
        private List<VaxPartnerUser> _vaxPartnerUsers;
        private string _filterText;
        /// <summary>
        /// Set while V_PropertyChanged is changing other items, so those changes don't re-enter the
        /// handler.
        /// </summary>
        private bool _ignorePropChange = false;
        private List<SelectableVm<VaxPartnerUser>> _vaxPartnerUserCollection;
        private ICollectionView _eventCollectionView;
        private string _selectedText = ResourceKeys.Name;
        private string _selectedVaxPartnerUser;
        #endregion Fields

        #region Properties
        public List<VaxPartnerUser> VaxPartnerUsers 
        { 
            get => _vaxPartnerUsers;
            set
            {
                SetProperty(ref _vaxPartnerUsers, value);
                // The item list is built only when a non-null user list arrives and no collection
                // exists yet. Clone clears the collection first so the copy gets its own items.
                if (_vaxPartnerUsers != null && VaxPartnerUserCollection == null)
                {
                    //dummu view model is to count the selection of other items to select the whole selection if all are selected
                    _dummyResource = new SelectableVm<VaxPartnerUser>(new VaxPartnerUser { FirstName = ResourceKeys.Name });
                    _dummyResource.PropertyChanged += V_PropertyChanged;
                    var col = new List<SelectableVm<VaxPartnerUser>> { _dummyResource };
                    _vaxPartnerUsers.ForEach(d =>
                    {
                        var item = new SelectableVm<VaxPartnerUser>(d);
                        item.PropertyChanged += V_PropertyChanged;

                        col.Add(item);
                    });
                    VaxPartnerUserCollection = col;
                }
            }
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                SetProperty(ref _filterText, value);

                // Blank text shows the full collection. Otherwise names are matched as a trimmed,
                // case-insensitive substring, so " ann " matches "Joanne", and the dummy always
                // stays in the list.
                var coll = string.IsNullOrWhiteSpace(FilterText)
                            ? VaxPartnerUserCollection
                            : VaxPartnerUserCollection.Where(v => v == _dummyResource || v.Item.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                // A fresh default view is made over the filtered list each time the text changes.
                EventCollectionView = CollectionViewSource.GetDefaultView(coll);
            }
        }

        private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(!_ignorePropChange && e.PropertyName == nameof(SelectableVm<VaxPartnerUser>.IsSelected))
            {
                // Ticking other items below would fire this handler again, so the flag is set for
                // the duration.
                _ignorePropChange = true;

                var rvm = sender as SelectableVm<VaxPartnerUser>;

                if (rvm == _dummyResource)
                {
                    // Toggling the dummy sets every item in the full collection, not just the
                    // filtered view, to the dummy's state.
                    VaxPartnerUserCollection.ForEach(v => v.IsSelected = rvm.IsSelected);
                }
                else
                {
                    // The dummy is ticked only when no real user is left unticked. For example,
                    // unticking one of three users also unticks the dummy.
                    _dummyResource.IsSelected = !VaxPartnerUserCollection.Any(v => v != _dummyResource && !v.IsSelected);
                }

                var selectedUsers = VaxPartnerUserCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
                // The summary is the placeholder for none and the user's name for one. For more,
                // it compares against VaxPartnerUsers.Count: with 3 users, 3 ticked gives
                // "vax_all_user" and 2 ticked gives "vax_multiple_user".
                SelectedVaxPartnerUser = (selectedUsers.Count == 0 ? ResourceKeys.Name : 
                                          selectedUsers.Count == 1 ? selectedUsers[0].Item.Name : 
                                          selectedUsers.Count == VaxPartnerUsers.Count ? _localeService.GetLocaleString("vax_all_user") : _localeService.GetLocaleString("vax_multiple_user"));
                
                // For example, two ticks give "2 Selected". This text also drives IsRuleSelected
                // through its setter.
                SelectedText = (selectedUsers.Count == 0 ? ResourceKeys.Name : selectedUsers.Count+" Selected");
                
                _ignorePropChange = false;
            }
        }

        /// <summary>
        /// Replacing the collection also resets the view to the unfiltered list.
        /// </summary>
        public List<SelectableVm<VaxPartnerUser>> VaxPartnerUserCollection { get => _vaxPartnerUserCollection; set { SetProperty(ref _vaxPartnerUserCollection, value); EventCollectionView = CollectionViewSource.GetDefaultView(_vaxPartnerUserCollection); } }

        public ICollectionView EventCollectionView { get => _eventCollectionView; set => SetProperty(ref _eventCollectionView, value); }

        public string SelectedVaxPartnerUser { get => _selectedVaxPartnerUser; set => SetProperty(ref _selectedVaxPartnerUser, value); }

        public string SelectedText 
        {
            get => _selectedText;
            set 
            {
                SetProperty(ref _selectedText, value);

                // The rule counts as chosen whenever at least one user is ticked, which is when
                // the text is not the placeholder.
                IsRuleSelected = _selectedText != ResourceKeys.Name;
            }
        }
        #endregion Properties

        /// <summary>
        /// SubRules must be set before SelectedRule, because the selection looks the operator up in
        /// RuleOperations. Users come last so the item list is built once.
        /// </summary>
        public CardHolderRule(ILocaleService _localeService, List<VaxPartnerUser> vaxPartnerUsers)
        {
            DisplayText = _localeService.GetLocaleString("vax-userdetails");

            SubRules = new List<string>() 
            {
                _localeService.GetLocaleString("equals"),
                _localeService.GetLocaleString("notEquals")
            };

            SelectedRule = SubRules[0];
            VaxPartnerUsers = vaxPartnerUsers;
        }

        /// <summary>
        /// The memberwise copy would share the item list, so it is nulled and rebuilt from a copy
        /// of the user list. Through the copy's setter, the new items' handlers are bound to the
        /// clone.
        /// </summary>
        internal override BaseRule Clone()
        {
            CardHolderRule dICloned = (CardHolderRule)this.MemberwiseClone();
            dICloned.VaxPartnerUserCollection = null;
            
            var vaxSelectedResources = new List<VaxPartnerUser>();
            for (int i = 0; i < VaxPartnerUsers?.Count; i++)
            {
                vaxSelectedResources.Add(VaxPartnerUsers[i]);
            }
            dICloned.VaxPartnerUsers = vaxSelectedResources;

            // Both lists come from the same users in the same order, so ticks are copied by
            // position, dummy first. Each copied tick runs the clone's handler and rebuilds its
            // summary.
            if (VaxPartnerUserCollection?.Count == dICloned.VaxPartnerUserCollection?.Count)
            {
                for (int i = 0; i < VaxPartnerUserCollection.Count; i++)
                {
                    dICloned.VaxPartnerUserCollection[i].IsSelected = VaxPartnerUserCollection[i].IsSelected;
                }
            }
            return dICloned;
        }
        internal override bool IsValid()
        {
            // Valid only when a summary exists and is not the placeholder, meaning at least one
            // user is ticked.
            return (!string.IsNullOrEmpty(SelectedVaxPartnerUser) && SelectedVaxPartnerUser != ResourceKeys.Name);
        }
        internal override void Restore(BaseRule cloned)
        {
            var reader = (CardHolderRule)cloned;
            // Each copied tick below runs the handler, which rebuilds both texts from the restored
            // ticks.
            SelectedVaxPartnerUser = reader.SelectedVaxPartnerUser;
            _selectedText = reader.SelectedText;
            SelectedRule = reader.SelectedRule;

            // Ticks are copied by position, which relies on both collections having been built
            // from the same user order.
            if (VaxPartnerUserCollection?.Count == reader.VaxPartnerUserCollection?.Count)
            {
                for (int i = 0; i < reader.VaxPartnerUserCollection.Count; i++)
                {
                    VaxPartnerUserCollection[i].IsSelected = reader.VaxPartnerUserCollection[i].IsSelected;
                }
            }
        }
        internal override void Reset()
        {
            base.Reset();
            // The texts are reset through their setters first. Clearing the flags below fires the
            // handler for each selected item, which resets the summary through the setters.
            SelectedText = ResourceKeys.Name;
            SelectedVaxPartnerUser = null;

            // If the dummy at index 0 is ticked, clearing it unticks every item at once, and the
            // remaining clears change nothing.
            if (VaxPartnerUserCollection?.Count > 0)
            {
                for (int i = 0; i < VaxPartnerUserCollection.Count; i++)
                {
                    VaxPartnerUserCollection[i].IsSelected = false;
                }
            }
        }
        internal override bool Validate(BaseRule selectedRule)
        {
            if (selectedRule is CardHolderRule cho)
            {
                // Compares the summary texts, not the ids. A null summary counts as no match.
                return SelectedVaxPartnerUser?.Equals(cho.SelectedVaxPartnerUser) ?? false;
            }
            return false;
        }
        internal override string[] GetState()
        {
            // The dummy is excluded, so ticking users with ids 7 and 12 gives "7,12". The operator
            // is "Equal" only when the first sub-rule is selected.
            var selectedItems = VaxPartnerUserCollection?.Where(v => v != _dummyResource && v.IsSelected).ToList();
            var ids = string.Join(",", selectedItems.Select(d => d.Item.Id).ToArray());
            return new string[] { nameof(RuleTypes.UserId), SelectedRule != null && SelectedRule.Equals(SubRules[0]) ? "Equal" : "NotEqual", ids.ToString() };
        }
        internal override void UpdateData(BaseRule selectedRule)
        {
            // Merges rather than copies: ticks from the other rule are added by position, and
            // existing ticks are never cleared.
            if (VaxPartnerUserCollection != null && selectedRule is CardHolderRule cardHolderRule)
            {
                var vCardHolder = cardHolderRule.VaxPartnerUserCollection;
                if(vCardHolder != null)
                {
                    for (int i = 0; i < vCardHolder.Count; i++)
                    {
                        if (vCardHolder[i].IsSelected)
                        {
                            VaxPartnerUserCollection[i].IsSelected = true;
                        }
                    }
                }
            }
        }
    }
}

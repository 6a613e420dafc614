/*
 * Defines a filter rule that matches cardholder users by Id, with an equals or not-equals
 * operator. Every user is wrapped in a checkable entry, and a first extra entry ticks or clears
 * them all. V_PropertyChanged reacts to each tick by updating that first entry, the summary label
 * and SelectedText. Clone builds fresh entries and copies the ticks onto them by position, while
 * Restore and UpdateData copy ticks back by position. All three rely on both lists holding the
 * same users in the same order. GetState turns the ticked users into a five-string rule
 * description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class CardHolderRule : BaseRule
{
    private SelectableVm<VaxPartnerUser> _dummyResource;
    private List<VaxPartnerUser> _vaxPartnerUsers;
    private string _filterText;
    /// <summary>
    /// Stops re-entry while the handler itself changes IsSelected on other entries.
    /// </summary>
    private bool _ignorePropChange;

    public List<VaxPartnerUser> VaxPartnerUsers
    {
        get => _vaxPartnerUsers;
        set
        {
            SetProperty(ref _vaxPartnerUsers, value);
            // The wrapper list is built only on the first non-null assignment. Later assignments
            // replace the raw list but keep the existing entries, unless the collection was first
            // set back to null, which is what Clone does.
            if (_vaxPartnerUsers != null && VaxPartnerUserCollection == null)
            {
                _dummyResource = new SelectableVm<VaxPartnerUser>(new VaxPartnerUser { FirstName = ResourceKeys.Name });
                _dummyResource.PropertyChanged += V_PropertyChanged;
                var resourceCol = new List<SelectableVm<VaxPartnerUser>> { _dummyResource };
                _vaxPartnerUsers.ForEach(d =>
                {
                    var vm = new SelectableVm<VaxPartnerUser>(d);
                    vm.PropertyChanged += V_PropertyChanged;
                    resourceCol.Add(vm);
                });

                VaxPartnerUserCollection = resourceCol;
            }
        }
    }
    public string FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);
            // Filtering is by Name, trimmed and without regard to case, and the first entry always
            // stays visible. Empty text shows the full list again.
            var filterCol = string.IsNullOrWhiteSpace(FilterText)
                ? VaxPartnerUserCollection
                : VaxPartnerUserCollection.Where(v => v == _dummyResource || v.Item.Name.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();

            EventCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(filterCol);
        }
    }

    private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_ignorePropChange)
            return;

        if (e.PropertyName == nameof(SelectableVm<VaxPartnerUser>.IsSelected))
        {
            _ignorePropChange = true;
            var rvm = sender as SelectableVm<VaxPartnerUser>;
            // Ticking the first entry sets every entry to its state. Ticking a user instead sets
            // the first entry to true only if no real user is left unticked.
            if (rvm == _dummyResource)
                VaxPartnerUserCollection.ForEach(v => v.IsSelected = rvm.IsSelected);
            else
                _dummyResource.IsSelected = !VaxPartnerUserCollection.Any(v => v != _dummyResource && !v.IsSelected);

            var selected = VaxPartnerUserCollection.Where(v => v != _dummyResource && v.IsSelected).ToList();
            SelectedVaxPartnerUser = GetSelectedText(selected);
            SelectedText = selected.Count == 0 ? ResourceKeys.Name : selected.Count + " Selected";
            _ignorePropChange = false;
        }
    }
    
    /// <summary>
    /// The count is checked against VaxPartnerUsers, which excludes the first entry. With 5 users:
    /// 0 ticked gives ResourceKeys.Name, 5 ticked gives the localized "all users" text, 1 ticked
    /// gives that user's name, and 2 to 4 ticked give the localized "multiple users" text.
    /// </summary>
    private string GetSelectedText(List<SelectableVm<VaxPartnerUser>> selected)
    {
        if (selected.Count == 0)
            return ResourceKeys.Name;
        if (selected.Count == VaxPartnerUsers.Count)
            return _localeService.GetLocaleString("vax_all_user");
        if (selected.Count == 1)
            return selected[0].Item.Name;
        return _localeService.GetLocaleString("vax_multiple_user");
    }

    public List<SelectableVm<VaxPartnerUser>> VaxPartnerUserCollection
    {
        get => _vaxPartnerUserCollection;
        set
        {
            SetProperty(ref _vaxPartnerUserCollection, value);
            EventCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(_vaxPartnerUserCollection);
        }
    }
    
    private List<SelectableVm<VaxPartnerUser>> _vaxPartnerUserCollection;

    public ICollectionView EventCollectionView
    {
        get => _eventCollectionView;
        set => SetProperty(ref _eventCollectionView, value);
    }

    public string SelectedVaxPartnerUser
    {
        get => _selectedVaxPartnerUser;
        set => SetProperty(ref _selectedVaxPartnerUser, value);
    }
    
    public string SelectedText
    {
        get => _selectedText;
        set
        {
            SetProperty(ref _selectedText, value);
            // ResourceKeys.Name is the placeholder, so any other text marks the rule as selected.
            IsRuleSelected = _selectedText != ResourceKeys.Name;
        }
    }

    private ICollectionView _eventCollectionView;
    private string _selectedVaxPartnerUser;
    private string _selectedText = ResourceKeys.Name;
    
    public CardHolderRule(ILocaleService localeService, List<VaxPartnerUser> vaxPartnerUsers)
    {
        DisplayText = localeService.GetLocaleString("vax-userdetails");
        SubRules = new List<string>(2) {
            localeService.GetLocaleString("equals"),
            localeService.GetLocaleString("notEquals")
        };
        // SelectedRule defaults to the "equals" text. GetState maps SubRules[0] to "Equal" and any
        // other value to "NotEqual".
        SelectedRule = SubRules[0];
        VaxPartnerUsers = vaxPartnerUsers;
    }

    internal override BaseRule Clone()
    {
        var clone = (CardHolderRule)MemberwiseClone();
        // Setting the collection to null lets the VaxPartnerUsers setter below build new entries
        // and a new first entry, all subscribed to the clone's own handler, instead of sharing the
        // original's objects.
        clone.VaxPartnerUserCollection = null;
        var list = new List<VaxPartnerUser>();
        // With no user list the loop does not run, so the clone gets an empty list and its
        // collection holds only the first entry.
        for (var i = 0; i < VaxPartnerUsers?.Count; i++)
            list.Add(VaxPartnerUsers[i]);

        clone.VaxPartnerUsers = list;
        // Both collections include the first entry, so their counts match whenever both were built
        // from the same users. Each copied tick then runs the clone's handler, which rebuilds the
        // clone's labels.
        if (VaxPartnerUserCollection?.Count == clone.VaxPartnerUserCollection?.Count)
            for (var i = 0; i < VaxPartnerUserCollection.Count; i++)
                clone.VaxPartnerUserCollection[i].IsSelected = VaxPartnerUserCollection[i].IsSelected;

        return clone;
    }

    /// <summary>
    /// Valid only when the summary label names a real selection, meaning it is neither empty nor
    /// the placeholder.
    /// </summary>
    internal override bool IsValid()
        => !string.IsNullOrEmpty(SelectedVaxPartnerUser) && SelectedVaxPartnerUser != ResourceKeys.Name;

    internal override void Restore(BaseRule cloned)
    {
        var clone = (CardHolderRule)cloned;
        SelectedVaxPartnerUser = clone.SelectedVaxPartnerUser;
        // The field is assigned directly, without the property setter. The per-entry ticks below
        // can still run the handler, which recomputes both texts from the ticks.
        _selectedText = clone.SelectedText;
        SelectedRule = clone.SelectedRule;
        if (VaxPartnerUserCollection?.Count == clone.VaxPartnerUserCollection?.Count)
            for (var i = 0; i < clone.VaxPartnerUserCollection.Count; i++)
                VaxPartnerUserCollection[i].IsSelected = clone.VaxPartnerUserCollection[i].IsSelected;
    }
    
    internal override void Reset()
    {
        base.Reset();
        SelectedText = ResourceKeys.Name;
        SelectedVaxPartnerUser = null;
        // Texts are reset through their setters first. Clearing each entry then goes through
        // V_PropertyChanged, which sets both texts through their setters.
        if (VaxPartnerUserCollection?.Count > 0)
            foreach (var vm in VaxPartnerUserCollection)
                vm.IsSelected = false;
    }

    internal override bool Validate(BaseRule selectedRule)
    {
        var otherRule = selectedRule as CardHolderRule;
        if (otherRule == null)
        {
            return false;
        }

        // Two rules are equal when their summary labels are equal. The Ids behind those labels are
        // not compared.
        return SelectedVaxPartnerUser?.Equals(otherRule.SelectedVaxPartnerUser) == true;
    }

    internal override string[] GetState()
    {
        var filterCol = VaxPartnerUserCollection?.Where(v => v != _dummyResource && v.IsSelected).ToList() ?? new List<SelectableVm<VaxPartnerUser>>();
        // The Ids of the ticked users, excluding the first entry, are joined with commas. For
        // example, ticked users with Ids 7 and 9 give "7,9", and no ticked users give an empty
        // string.
        var value = string.Join(",", filterCol.Select(d => d.Item.Id).ToArray());

        var filterText = GetSelectedText(filterCol);
        
        // Holds, in order: the field name, the operator, the Id list, the operator's display text
        // and the summary label.
        return [
            "UserId",
            SelectedRule != null && SelectedRule.Equals(SubRules[0]) ? "Equal" : "NotEqual",
            value,
            SelectedRule,
            filterText
        ];
    }

    internal override void UpdateData(BaseRule selectedRule)
    {
        if (VaxPartnerUserCollection != null)
        {
            // Ticks are matched by index and only ever added, so users already ticked here stay
            // ticked even when the other rule has them unticked.
            if (selectedRule is CardHolderRule otherRule)
            {
                var selectedUsers = otherRule.VaxPartnerUserCollection;
                if (selectedUsers != null)
                    for (var i = 0; i < selectedUsers.Count; i++)
                        if (selectedUsers[i].IsSelected)
                            VaxPartnerUserCollection[i].IsSelected = true;
            }
        }
    }
}

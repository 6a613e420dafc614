/*
 * Defines a rule on an event's sub-event type. It offers an equals or not-equals choice from the
 * base class, plus one event chosen from a fixed set of names shown in localized form. Event
 * values are wrapped as selectable items behind a collection view, which FilterText replaces with
 * a filtered one. SelectedEventVm and SelectedEventValue keep each other in step the way the base
 * rule's selection properties do. GetState turns the choice into an array that carries both the
 * localized text and the fixed key behind it, while Restore, Reset and Validate work against
 * another copy of the rule.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Data;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class EventRule : BaseRule
{
    private readonly Dictionary<string, string> _dictionary;
    private List<string> _eventValues;
    private List<SelectableVm<string>> _eventValueCollection;
    private SelectableVm<string> _selectedEventVm;
    private string _selectedEventValue;

    public EventRule(ILocaleService localeService)
    {
        // SubRules must be set before SelectedRule, whose setter looks up the first option among
        // the operations built from it; the rule therefore starts on equals with no event chosen.
        DisplayText = localeService.GetLocaleString("subEventType");
        SubRules = [localeService.GetLocaleString("equals"), localeService.GetLocaleString("notEquals")];
        SelectedRule = SubRules[0];
        _dictionary = GetSubeventTypes();
        EventValues = [.. _dictionary.Keys];
    }

    public List<string> EventValues
    {
        get => _eventValues;
        set
        {
            SetProperty(ref _eventValues, value);
            if (_eventValues == null) return;
            var collection = new List<SelectableVm<string>>();
            _eventValues.ForEach(d => collection.Add(new SelectableVm<string>(d)));
            // A new list of wrappers is built each time, and the view is replaced with an
            // unfiltered one whatever FilterText holds.
            EventValueCollection = collection;
        }
    }

    public List<SelectableVm<string>> EventValueCollection
    {
        get => _eventValueCollection;
        set
        {
            SetProperty(ref _eventValueCollection, value);
            EventCollectionView = CollectionViewSource.GetDefaultView(_eventValueCollection);
        }
    }


    public SelectableVm<string> SelectedEventVm
    {
        get => _selectedEventVm;
        set
        {
            if (value == null) return;
            if (_selectedEventVm != null)
            {
                _selectedEventVm.IsSelected = false;
            }
            SetProperty(ref _selectedEventVm, value);
            _selectedEventVm.IsSelected = true;
            SelectedEventValue = value.Item; //Update selected rule on changing the check box.
        }
    }

    public string SelectedEventValue
    {
        get => _selectedEventValue;
        set
        {
            // Null is ignored. Every check is cleared, then the item with this text is found and
            // checked; First throws if the text is not one of the event values. Assigning
            // SelectedEventVm calls back into this setter, which then finds the item already
            // matching and stops.
            if (value == null) return;
            SetProperty(ref _selectedEventValue, value);
            EventValueCollection?.ForEach(d => d.IsSelected = false);
            if (_selectedEventVm?.Item != value)
            {
                SelectedEventVm = EventValueCollection?.First(d => d.Item.Equals(_selectedEventValue));
            }

            if (SelectedEventVm != null)
            {
                SelectedEventVm.IsSelected = true;
            }
        }
    }

    internal override bool IsValid()
    {
        return SelectedEventValue != null;
    }
    internal override void Restore(BaseRule cloned)
    {
        // The sub rule is copied through its setter. A null value in the clone cannot go through
        // the setter, which ignores null, so the selection is cleared field by field with
        // notifications raised by hand.
        SelectedRule = ((EventRule)cloned).SelectedRule;
        var value = ((EventRule)cloned).SelectedEventValue;
        if (value == null)
        {
            EventValueCollection?.ForEach(d => d.IsSelected = false);
            _selectedEventValue = null;
            _selectedEventVm = null;
            RaisePropertyChanged(nameof(SelectedEventVm));
            RaisePropertyChanged(nameof(SelectedEventValue));
        }
        else
        {
            SelectedEventValue = value;
        }
    }

    internal override void Reset()
    {
        base.Reset();
        // Cleared directly because both event setters ignore null.
        _selectedEventValue = null;
        _selectedEventVm = null;
        RaisePropertyChanged(nameof(SelectedEventVm));
    }

    internal override bool Validate(BaseRule selectedRule)
    {
        if (selectedRule is not EventRule r) return false;
        // True only when the other rule is an EventRule with an equal, non-null event value; the
        // equals or not-equals choice is not compared.
        return SelectedEventValue?.Equals(r.SelectedEventValue) == true;    
    }

    internal override string[] GetState()
    {
        // Call once IsValid holds, since the key lookup needs a non-null value. The five entries
        // are a fixed tag, "Equal" for the first sub rule and "NotEqual" otherwise, the event key,
        // then the displayed sub rule and event text. With equals chosen and the localized
        // DoorOpen text selected, the first three are "SubEventType", "Equal", "DoorOpen".
        return ["SubEventType", SelectedRule != null && SelectedRule.Equals(SubRules[0])? "Equal":"NotEqual", GetKey(SelectedEventValue), SelectedRule, SelectedEventValue];
    }
    

    private string GetKey(string selectedEventValue)
    {
        // Maps a localized name back to its fixed key; text not in the dictionary is returned as
        // it stands.
        return _dictionary.TryGetValue(selectedEventValue, out var key) ? key : selectedEventValue;
    }

    #region Filter

    /// <summary> Command to clear filter text </summary>
    private DelegateCommand _clearEventFilterCommand;
    /// <summary>
    /// Built on first use and then reused; it empties FilterText, which brings back the full list.
    /// </summary>
    public DelegateCommand ClearEventFilterTextCommand => _clearEventFilterCommand ?? (_clearEventFilterCommand = new DelegateCommand(
                                                              () => FilterText = string.Empty));

    /// <summary> The text to be used as filter while searching, filter the events grid based on partial string matching </summary>
    private string _filterText;
    public string FilterText
    {
        get => _filterText;
        set
        {
            SetProperty(ref _filterText, value);
            // Blank or whitespace text shows the whole collection. Otherwise the filter keeps
            // items containing the trimmed text in any case, so " door " matches each entry whose
            // localized name contains "Door". The view is replaced, not filtered in place, and
            // check state lives on the shared SelectableVm items, so it survives filtering.
            var list = string.IsNullOrWhiteSpace(FilterText)
                ? EventValueCollection
                : EventValueCollection.Where(v => v.Item.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            EventCollectionView = CollectionViewSource.GetDefaultView(list);
        }
    }

    /// <summary> The collection view of the event value list </summary>
    private ICollectionView _eventCollectionView;
    public ICollectionView EventCollectionView
    {
        get => _eventCollectionView;
        set
        {
            SetProperty(ref _eventCollectionView, value);
        }
    }
    #endregion

    /// <summary>
    /// Maps each localized event name to its fixed key. The keys come from the locale service, so
    /// two names translating to the same text would make this initializer throw on the duplicate
    /// key.
    /// </summary>
    private Dictionary<string, string> GetSubeventTypes() =>
        new()
        {
            {_localeService.GetLocaleString("DoorUnlocked"), "DoorUnlocked"},
            {_localeService.GetLocaleString("DoorClosed"), "DoorClosed"},
            {_localeService.GetLocaleString("DoorLocked"), "DoorLocked"},
            {_localeService.GetLocaleString("DoorHeldOpen"), "DoorHeldOpen"},
            {_localeService.GetLocaleString("DoorOpen"), "DoorOpen"},
            {_localeService.GetLocaleString("DoorForcedOpen"), "DoorForcedOpen"},
            {_localeService.GetLocaleString("DoorModeOverrideDisabled"), "DoorModeOverrideDisabled"},
            {_localeService.GetLocaleString("DoorModeOverrideEnabled"), "DoorModeOverrideEnabled"},
            {_localeService.GetLocaleString("DoorModeOverrideEnabledWithAutoResume"), "DoorModeOverrideEnabledWithAutoResume"},
            {_localeService.GetLocaleString("ReaderWrongTimeZone"), "ReaderWrongTimeZone"},
            {_localeService.GetLocaleString("ReaderNoPrivilege"), "ReaderNoPrivilege"},
            {_localeService.GetLocaleString("ReaderCardInvalid"), "ReaderCardInvalid"},
            {_localeService.GetLocaleString("ReaderCardValid"), "ReaderCardValid"},
            {_localeService.GetLocaleString("ReaderCardStartWorkingDateInvalid"), "ReaderCardStartWorkingDateInvalid"},
            {_localeService.GetLocaleString("ReaderCardLastWorkingDateInvalid"), "ReaderCardLastWorkingDateInvalid"},
            {_localeService.GetLocaleString("ReaderCardExpectPin"), "ReaderCardExpectPin"},
            {_localeService.GetLocaleString("ReaderCardPinValid"), "ReaderCardPinValid"},
            {_localeService.GetLocaleString("ReaderCardMaster"), "ReaderCardMaster"},
            {_localeService.GetLocaleString("ReaderPinIncorrect"), "ReaderPinIncorrect"},
            {_localeService.GetLocaleString("ReaderSecurityLevelInvalid"), "ReaderSecurityLevelInvalid"},
            {_localeService.GetLocaleString("DebugReaderUnknownCardFormat"), "DebugReaderUnknownCardFormat"},
            {_localeService.GetLocaleString("ReaderApbViolatedNotAllowed"), "ReaderApbViolatedNotAllowed"},
            {_localeService.GetLocaleString("ReaderApbViolatedButAllowed"), "ReaderApbViolatedButAllowed"}
        };

}

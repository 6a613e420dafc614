/*
 * Defines a text-value filter rule for one event subtype. Its operator list comes from a
 * dictionary that maps display text to a stored key. IsValid checks the entered value, and when
 * IsSpinnerEnabled is set it must also be an integer. GetState writes the stored key for the
 * chosen operator, while GetValue maps a stored key back to its display text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions;

public class LPRRule : BaseRule
{
    private readonly Dictionary<string, string> _dictionary;
    private string _selectedValue;
    public string SubEventType { get; set; }
    public bool IsSpinnerEnabled { get; set; }
    public string SelectedValue
    {
        get => _selectedValue;
        set => SetProperty(ref _selectedValue, value);
    }
    
    public LPRRule(string displayText, string subEventType, string placeHolder, Dictionary<string, string> subRules, bool isSpinnerEnabled = false)
    {
        DisplayText = displayText;
        SubEventType = subEventType;
        // Keys are the operator texts shown to the user, and values are the keys written by
        // GetState. The dictionary must be non-null and non-empty, because SubRules[0] is read
        // right away.
        _dictionary = subRules;
        SubRules = _dictionary.Keys.ToList();
        SelectedRule = SubRules[0];
        PlaceHolder = placeHolder;
        IsSpinnerEnabled = isSpinnerEnabled;
    }
    
    internal override bool IsValid()
    {
        // For example, with the spinner on, "12" passes, while "12a" and "  " fail. With the
        // spinner off, any non-blank text passes.
        return !string.IsNullOrWhiteSpace(SelectedValue) && (!IsSpinnerEnabled || int.TryParse(SelectedValue, out _));
    }

    internal override void Restore(BaseRule cloned)
    {
        var otherRule = (LPRRule)cloned;
        SelectedRule = otherRule.SelectedRule;
        SelectedValue = otherRule.SelectedValue;
    }

    internal override void Reset()
    {
        base.Reset();
        RaisePropertyChanged(nameof(SelectedRuleOperation));
        // The backing field is cleared directly, so no SelectedValue change is raised here.
        _selectedValue = null;
    }

    internal override bool Validate(BaseRule selectedRule)
    {
        var otherRule = selectedRule as LPRRule;
        if (otherRule == null)
        {
            return false;
        }

        return SelectedValue?.Equals(otherRule.SelectedValue) == true;
    }

    internal override string[] GetState()
    {
        var thisKey = GetKey(SelectedRule);
        return [
            SubEventType, // Lpr subEventType
            thisKey, // equal/notEqual 
            SelectedValue, // The parameterValue
            SelectedRule, // for display purpose
            SelectedValue // for display purpose
        ];
    }

    private string GetKey(string selectedEventValue)
        => _dictionary.TryGetValue(selectedEventValue, out var key) ? key : selectedEventValue;


    /// <summary>
    /// This is a reverse lookup from a stored key to its display text. When no entry has that
    /// value, the default pair's Key is returned, which is null.
    /// </summary>
    public string GetValue(string value) => _dictionary.FirstOrDefault(x => x.Value == value).Key;
}

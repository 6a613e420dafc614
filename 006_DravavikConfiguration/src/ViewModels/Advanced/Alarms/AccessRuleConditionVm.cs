/*
 * Holds the editable fields of one access rule condition, pairing the name, rule and value with
 * their display texts. Only Name raises a change notification when it is set.
 */
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms;

public class AccessRuleConditionVm : ChangeNotifier
{
    public bool Islpr {get; set;}
    
    private string? _name;
    public string? Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }
    
    public string? NameDisplayText { get; set; }
    public string? SelectedRule { get; set; }
    public string? SelectedRuleDisplayText { get; set; }
    public string? SelectedValue { get; set; }
    public string? SelectedValueDisplayText { get; set; }
}

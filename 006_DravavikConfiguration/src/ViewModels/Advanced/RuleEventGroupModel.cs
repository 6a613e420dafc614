/*
 * One selectable event group: title, value, type label, enabled flag and its list of event items.
 */
namespace Dravavik.Configuration.ViewModels.Advanced;

public class RuleEventGroupModel
{
    public List<RuleEventModel> Items { get; set; } = null!;

    public string? Title { get; set; }

    public string Type { get; set; } = null!;

    public string? Value { get; set; }

    public bool Enabled { get; set; }
}

/*
 * One selectable rule event: title, type, value, enabled flag and a related-resources flag.
 */
namespace Dravavik.Configuration.ViewModels.Advanced;

public class RuleEventModel
{
    public bool IsEnabled { get; set; }

    public bool RelatedResources { get; set; }

    public string? Title { get; set; }

    public string Type { get; set; } = null!;

    public string Value { get; set; } = null!;
}

/*
 * Checks how search rules become state lists of field, operator and value, and how
 * AuditLogComparer orders audit logs. An LPR rule maps its chosen sub-rule key through its
 * dictionary to the server operator, and GetValue maps an operator back to its key. A message rule
 * is valid only with non-blank text, and it matches only another message rule with exactly the
 * same text.
 */
using System.Reactive.Linq;
using Dravavik.Common.Models.Search;
using Dravavik.Search.ViewModels;
using Dravavik.Tests.Bootstrapper;
using Prism.Ioc;
using Xunit;

namespace Dravavik.Tests.Search;

/// <summary>
/// The access-control rules that become the conditions of a saved search, and the audit log
/// sorting.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class SearchRuleTests
{
    /// <summary>
    /// Clears any container that another test in the collection left set, so view models do not
    /// resolve its services.
    /// </summary>
    public SearchRuleTests() => ContainerLocator.SetContainerExtension(null);

    [Fact]
    public void LprRuleStatesTheServerOperatorOfTheChosenSubRule()
    {
        // The dictionary maps sub-rule keys to server operators; with none chosen, the state below
        // uses "is", giving Equals.
        var rule = new LPRRule("Plate", "PlateNumber", "", new Dictionary<string, string> { ["is"] = "Equals", ["contains"] = "Contains" });
        rule.SelectedValue = "AB123";
        Assert.Equal(["PlateNumber", "Equals", "AB123"], rule.GetState());

        rule.SelectedRule = "contains";
        Assert.Equal(["PlateNumber", "Contains", "AB123"], rule.GetState());
        // GetValue reverses the mapping, turning the operator Contains back into the key contains.
        Assert.Equal("contains", rule.GetValue("Contains"));
    }

    [Fact]
    public void MessageRuleMatchesOnlyTheSameTextOfAnotherMessageRule()
    {
        var locale = Fakes.Locale();
        var rule = new MessageRule(locale) { MessageValue = "door forced" };

        Assert.True(rule.IsValid());
        Assert.Equal(["Message", "Contains", "door forced"], rule.GetState());
        Assert.True(rule.Validate(new MessageRule(locale) { MessageValue = "door forced" }));
        // The match is case-sensitive, so "Door forced" does not match "door forced".
        Assert.False(rule.Validate(new MessageRule(locale) { MessageValue = "Door forced" }));
        // A rule of another type never matches, even with the same text.
        Assert.False(rule.Validate(new LPRRule("Plate", "PlateNumber", "", new() { ["is"] = "Equals" }) { SelectedValue = "door forced" }));
        // Whitespace-only text counts as blank.
        Assert.False(new MessageRule(locale) { MessageValue = "  " }.IsValid());
    }

    [Fact]
    public void AuditLogsSortByTimeThenHierarchyAndTheDirectionFlipsBoth()
    {
        var t = new DateTime(2024, 3, 5, 14, 0, 0);
        var logs = new[]
        {
            new AuditLogContent { ActionDateTime = t, Hierarchy = 2 },
            new AuditLogContent { ActionDateTime = t.AddMinutes(-1), Hierarchy = 5 },
            new AuditLogContent { ActionDateTime = t, Hierarchy = 1 }
        };
        var comparer = new AuditLogComparer();
        Assert.True(comparer.CanApplyCustomLogic("ActionDateTime"));
        Assert.False(comparer.CanApplyCustomLogic("UserName"));

        comparer.SetDirection(true);
        // Ascending puts the 13:59 log first, then the two 14:00 logs by Hierarchy, 1 before 2.
        Assert.Equal([logs[1], logs[2], logs[0]], logs.Order(Comparer<object>.Create(comparer.Compare)));
        comparer.SetDirection(false);
        // Descending flips both keys: the 14:00 logs come first with Hierarchy 2 before 1, then
        // the 13:59 log.
        Assert.Equal([logs[0], logs[2], logs[1]], logs.Order(Comparer<object>.Create(comparer.Compare)));
    }
}

using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;
using Xunit;
using Action = Dravavik.Configuration.Models.Action;

namespace Dravavik.Tests.Configuration;

public class AdvancedRuleAndActionTests
{
    [Fact]
    public void ConditionOperationAndRuleFollowEachOther()
    {
        var rule = new BaseRule { SubRules = ["Equals", "Does not equal"] };
        rule.SelectedRule = "Equals";
        Assert.True(rule.RuleOperations[0].IsSelected);

        rule.SelectedRuleOperation = rule.RuleOperations[1];

        Assert.Equal("Does not equal", rule.SelectedRule);
        Assert.False(rule.RuleOperations[0].IsSelected);
        Assert.True(rule.RuleOperations[1].IsSelected);
    }

    [Fact]
    public void DelayActionLoadsAndSavesItsDuration()
    {
        var delay = new Delay();
        delay.LoadModel(new Action { Type = "PauseAction", Data = new ActionData { Seconds = "PT2M5S" } });
        Assert.Equal(2, delay.Minutes);
        Assert.Equal(5, delay.Seconds);

        delay.Minutes = 3;

        Assert.True(delay.IsDirty);
        Assert.Equal("PT3M5S", ((PauseActionModel)delay.GetModel().Data).Seconds);
    }
}

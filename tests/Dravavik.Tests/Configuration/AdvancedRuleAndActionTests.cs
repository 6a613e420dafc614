using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;
using Dravavik.Configuration.ViewModels.Advanced.Rules;
using Dravavik.Tests.Bootstrapper;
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

    [Fact]
    public async Task RuleDetailsAddNewRulesAndUpdateSavedOnes()
    {
        // The rule payloads are recorded; an added rule gets a new id.
        var calls = new List<(string Method, BaseRulePayloadModel Payload)>();
        var (service, rules) = Fake<IRulesService>.Create();
        rules.On(nameof(IRulesService.AddRules), args => { calls.Add((nameof(IRulesService.AddRules), (BaseRulePayloadModel)args[0])); return new RuleResponse { Id = Guid.NewGuid().ToString() }; })
            .On(nameof(IRulesService.UpdateRules), args => { calls.Add((nameof(IRulesService.UpdateRules), (BaseRulePayloadModel)args[0])); return true; });
        var details = new RuleDetailsVm(service, null, null, null, null, null, null);
        var saved = new RuleItemVm();
        saved.Load(new RuleModel { Id = Guid.NewGuid(), Name = "Door", Enabled = true,
            OnActions = [new Action { Type = "PauseAction", Data = new ActionData { Seconds = "PT5S" } }] });
        var draft = new RuleItemVm();
        draft.Load(new RuleModel { Id = Guid.Empty, Name = "Rule2" });

        details.LoadModel(saved);
        details.Name = "Front door";
        Assert.True(details.IsDirty);
        Assert.True(await details.Save());

        details.LoadModel(draft);
        details.Name = " ";
        Assert.False(await details.Save());
        details.Name = "Gate";
        Assert.True(await details.Save());

        Assert.Equal(nameof(IRulesService.UpdateRules), calls[0].Method);
        Assert.Equal("Front door", calls[0].Payload.Name);
        Assert.Equal("PauseAction", Assert.Single(calls[0].Payload.OnActions).Type);
        Assert.Equal(nameof(IRulesService.AddRules), calls[1].Method);
        Assert.Equal(2, calls.Count);
        Assert.NotEqual(Guid.Empty, draft.Id);
        Assert.Equal("Front door", saved.Name);
    }
}

/*
 * Covers the advanced rule and action editors. BaseRule keeps its selected rule name and its list
 * of operations in step. The Delay action turns ISO 8601 durations into minutes and seconds, and
 * back. The RuleDetailsVm tests build the pane over a faked IRulesService whose handlers record
 * every payload, then check which service method each save called and the condition tree it
 * posted. The two internal helpers are also used by ProviderPartnerRuleTests.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Search;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Advanced.Actions;
using Dravavik.Configuration.ViewModels.Advanced.Actions.ActionItems;
using Dravavik.Configuration.ViewModels.Advanced.Rules;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Tests.Bootstrapper;
using Xunit;
using Action = Dravavik.Configuration.Models.Action;

namespace Dravavik.Tests.Configuration;

public class AdvancedRuleAndActionTests
{
    [Fact]
    public void ConditionOperationAndRuleFollowEachOther()
    {
        // Each name in SubRules becomes one entry of RuleOperations, in the same order.
        var rule = new BaseRule { SubRules = ["Equals", "Does not equal"] };
        rule.SelectedRule = "Equals";
        Assert.True(rule.RuleOperations[0].IsSelected);

        // Selecting an operation writes its name back to SelectedRule and moves IsSelected from
        // the old entry to the new one.
        rule.SelectedRuleOperation = rule.RuleOperations[1];

        Assert.Equal("Does not equal", rule.SelectedRule);
        Assert.False(rule.RuleOperations[0].IsSelected);
        Assert.True(rule.RuleOperations[1].IsSelected);
    }

    [Fact]
    public void DelayActionLoadsAndSavesItsDuration()
    {
        var delay = new Delay();
        // "PT2M5S" is an ISO 8601 duration of 2 minutes and 5 seconds.
        delay.LoadModel(new Action { Type = "PauseAction", Data = new ActionData { Seconds = "PT2M5S" } });
        Assert.Equal(2, delay.Minutes);
        Assert.Equal(5, delay.Seconds);

        delay.Minutes = 3;

        Assert.True(delay.IsDirty);
        // Saving rebuilds the duration from the edited minutes and the kept seconds, giving
        // PT3M5S.
        Assert.Equal("PT3M5S", ((PauseActionModel)delay.GetModel().Data).Seconds);
    }

    [Fact]
    public void ADelayOfOverAnHourKeepsItsHours()
    {
        var delay = new Delay();
        delay.LoadModel(new Action { Type = "PauseAction", Data = new ActionData { Seconds = "PT1H2M3S" } });

        // Hours fold into minutes on load (1 h 2 min gives 62), and saving splits them out again,
        // so the string round-trips unchanged.
        Assert.Equal(62, delay.Minutes);
        Assert.Equal(3, delay.Seconds);
        Assert.Equal("PT1H2M3S", ((PauseActionModel)delay.GetModel().Data).Seconds);
    }

    /// <summary>
    /// The details pane of a new rule named <paramref name="name"/>; the service puts each rule it adds in
    /// <paramref name="posted"/> and answers with a new id.
    /// </summary>
    internal static RuleDetailsVm NewRuleDetails(string name, List<BaseRulePayloadModel> posted)
    {
        // With maps a member name to a handler that receives the call's arguments as an array.
        var service = Fake<IRulesService>.With(new()
        {
            ["AddRules"] = a => { posted.Add((BaseRulePayloadModel)a[0]); return new RuleResponse { Id = Guid.NewGuid().ToString() }; }
        });
        // The other six dependencies are null; only the rules service is supplied.
        var details = new RuleDetailsVm(service, null, null, null, null, null, null);
        var rule = new RuleItemVm();
        // Guid.Empty marks a rule that is not yet stored, which makes Save go through AddRules.
        rule.Load(new RuleModel { Id = Guid.Empty, Name = name });
        details.LoadModel(rule);
        return details;
    }

    /// <summary>Two cameras, cam1 and cam2, as offered for vehicle motion.</summary>
    internal static IEnumerable<ResourceItem> VehicleMotionCameras() => new[] { "cam1", "cam2" }.Select(id => new ResourceItem
    {
        ResourceId = id, SourceType = SourceType.Camera, EventType = EventType.VehicleMotion, ConditionEventType = EventType.VehicleMotion
    });

    [Fact]
    public async Task RuleDetailsAddNewRulesAndUpdateSavedOnes()
    {
        // The rule payloads are recorded; an added rule gets a new id.
        var calls = new List<(string Method, BaseRulePayloadModel Payload)>();
        // Create returns the fake service together with a handle whose On calls register handlers
        // by member name; here they are chained for both methods.
        var (service, rules) = Fake<IRulesService>.Create();
        rules.On(nameof(IRulesService.AddRules), args => { calls.Add((nameof(IRulesService.AddRules), (BaseRulePayloadModel)args[0])); return new RuleResponse { Id = Guid.NewGuid().ToString() }; })
            .On(nameof(IRulesService.UpdateRules), args => { calls.Add((nameof(IRulesService.UpdateRules), (BaseRulePayloadModel)args[0])); return true; });
        var details = new RuleDetailsVm(service, null, null, null, null, null, null);
        var saved = new RuleItemVm();
        saved.Load(new RuleModel { Id = Guid.NewGuid(), Name = "Door", Enabled = true,
            OnActions = [new Action { Type = "PauseAction", Data = new ActionData { Seconds = "PT5S" } }] });
        var draft = new RuleItemVm();
        draft.Load(new RuleModel { Id = Guid.Empty, Name = "Rule2" });

        // The saved rule has a real id, so its save is expected to call UpdateRules, with its
        // pause action carried in OnActions.
        details.LoadModel(saved);
        details.Name = "Front door";
        Assert.True(details.IsDirty);
        Assert.True(await details.Save());

        details.LoadModel(draft);
        // A blank name fails Save before any service call, which is why calls ends with only two
        // entries.
        details.Name = " ";
        Assert.False(await details.Save());
        details.Name = "Gate";
        Assert.True(await details.Save());

        Assert.Equal(nameof(IRulesService.UpdateRules), calls[0].Method);
        Assert.Equal("Front door", calls[0].Payload.Name);
        Assert.Equal("PauseAction", Assert.Single(calls[0].Payload.OnActions).Type);
        Assert.Equal(nameof(IRulesService.AddRules), calls[1].Method);
        Assert.Equal(2, calls.Count);
        // The id from the AddRules reply is written back to the draft item, and the edited name is
        // written back to the saved one.
        Assert.NotEqual(Guid.Empty, draft.Id);
        Assert.Equal("Front door", saved.Name);
    }

    [Fact]
    public async Task ANewRuleIsReportedValidOnceItsEventIsPickedAndOnAnyResourcePostsTheEventWithNoSource()
    {
        var posted = new List<BaseRulePayloadModel>();
        var details = NewRuleDetails("Rule1", posted);
        // The rules page marks a new rule in error until the pane reports again.
        var reports = new List<bool>();
        details.OnErrorChanged += (_, hasError) => reports.Add(hasError);

        details.SelectedEvent = new ConfigEventVm(new EventModel { EventDisplayText = "Vehicle motion", RelatedResources = "Video Channels" });
        // Picking an event triggers exactly one report, and that report carries false.
        Assert.Equal([false], reports);
        // Video channels are offered as cameras.
        details.AlarmResourceVm.ResourceList = new(VehicleMotionCameras());
        details.AlarmResourceVm.SelectedResources = [details.AlarmResourceVm.ResourceList[0]];
        // Choosing a resource reports again, still false.
        Assert.Equal([false, false], reports);

        // With IsAnyResource, the condition names the source type, the event and the state but no
        // resource id; compare the four-value conditions posted per resource in
        // ProviderPartnerRuleTests.
        details.IsAnyResource = true;
        Assert.True(await details.Save());

        var condition = Assert.Single(posted.Single().Condition.Conditions);
        Assert.Equal(["Camera", "VehicleMotion", "On"], condition.Conditions.Select(c => c.TargetValue));
    }
}

/*
 * Checks what two creation flows post: a new integration partner from the access control form, and
 * a new rule with an event on two cameras. The services are faked by member name and keep each
 * posted argument. The tests can then assert on the partner model with its recorder id, and on the
 * rule's condition tree.
 */
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Search;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class ProviderPartnerRuleTests
{
    [Fact]
    public async Task ANewPartnerPostsTheFormsModelUnderTheChosenRecorder()
    {
        var posted = new List<(PartnerModel Model, Guid NvrId)>();
        var answer = new CreatePartnerResponse { Message = "Partner already exists" };
        // The handler reads answer on each call, so the later assignment turns the refusal into a
        // success.
        var service = Fake<IPartnerService>.With(new()
        {
            ["CreatePartner"] = a => { posted.Add(((PartnerModel)a[0], (Guid)a[1])); return Task.FromResult(answer); }
        });
        var nvr = new Nvr { Id = Guid.NewGuid(), Name = "nvr" };
        // Two recorders are offered and the second is selected; its id must go with the post.
        var dialog = new NewPartnerVm(service, [new Nvr { Id = Guid.NewGuid() }, nvr]) { SelectedNvr = nvr };
        dialog.SelectedForm = dialog.Forms.Single(v => v.PartnerType == "Access Control");
        var form = (VaxPartnerInfoVm)dialog.SelectedForm;
        form.Name = "Doors";
        form.Address = "10.0.0.9";
        form.Username = "admin";
        form.Password = "pw";

        // A reply without an Id makes Create return false and show the reply's message.
        Assert.False(await dialog.Create());
        Assert.Equal("Partner already exists", dialog.ErrorMessage);

        answer = new CreatePartnerResponse { Id = Guid.NewGuid().ToString() };
        Assert.True(await dialog.Create());

        var (model, nvrId) = posted.Last();
        var vax = Assert.IsType<VaxPartnerModel>(model);
        Assert.Equal(nvr.Id, nvrId);
        // The port 11001 and Secured come from the form's defaults, not from the test, which sets
        // only the name, address and credentials.
        Assert.Equal(("Doors", "10.0.0.9", 11001, true), (vax.Name, vax.EndPoint.Host, vax.EndPoint.Port, vax.EndPoint.Secured));
        // As with devices, the password field carries a Basic-scheme value.
        Assert.Equal("Basic YWRtaW46cHc=", vax.Credentials.Password);
        // Both ids are fixed values that the form fills in.
        Assert.Equal(("00000000-0000-0000-0000-000000000004", "00000000-0000-0000-0000-000000000003"), (vax.PartnerId, vax.PartnerTypeId));
    }

    [Fact]
    public async Task ANewRulePostsTheChosenEventOnTheCheckedResources()
    {
        var posted = new List<BaseRulePayloadModel>();
        var details = AdvancedRuleAndActionTests.NewRuleDetails("Gate", posted);

        details.SelectedEvent = new ConfigEventVm(new EventModel { EventDisplayText = "Vehicle motion" });
        details.AlarmResourceVm.SelectedResources = AdvancedRuleAndActionTests.VehicleMotionCameras().ToList();
        Assert.True(details.IsDirty);
        Assert.True(await details.Save());

        var root = posted.Single().Condition;
        // The root is an And compound with one Or beneath it. The Or holds one condition per
        // checked resource, each giving the source type, the event, the state and the resource id.
        Assert.Equal((Operator.And, Scope.CompoundLogic), (root.Operator, root.Scope));
        var either = Assert.Single(root.Conditions);
        Assert.Equal(Operator.Or, either.Operator);
        Assert.Equal([["Camera", "VehicleMotion", "On", "cam1"], ["Camera", "VehicleMotion", "On", "cam2"]],
            either.Conditions.Select(v => v.Conditions.Select(c => c.TargetValue).ToArray()));
        // No actions were added, so OnActions is empty.
        Assert.Empty(posted.Single().OnActions);
    }
}

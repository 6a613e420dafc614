/*
 * Loads a relay's details through a faked IRelayOutputService. The delay is stored as an ISO 8601
 * duration string; the test checks that it is shown as whole seconds and written back in the same
 * string form.
 */
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Resources.RelayOutput;
using Dravavik.Common.Contracts;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class ResourcesRelayOutputTests
{
    [Fact]
    public async Task RelayDelayIsReadFromItsDurationAndSentBackUnchanged()
    {
        var relayService = Fake<IRelayOutputService>.With(new()
        {
            [nameof(IRelayOutputService.GetRelayOutputOptions)] = _ => new RelayOutputOptionsModel { DelayTimes = ["PT0S", "PT5S"] },
            [nameof(IRelayOutputService.GetRelayOutputSettings)] = _ => new RelayOutputSettingModel { Delay = "PT5S", IdleState = "Open", Mode = "Bistable" },
        });
        var details = new RelayDetailsVm(relayService, Fake<IResourceNotificationService>.Create().Service);

        await details.Load(new ResourceModel { Id = Guid.NewGuid(), Name = "Relay 1" });

        // PT5S reads as 5, and GetRelayOutputModel turns it back into PT5S, so a load followed by
        // a save leaves the value unchanged.
        Assert.Equal(5, details.Delay);
        Assert.Equal("PT5S", details.GetRelayOutputModel().delay);
    }
}

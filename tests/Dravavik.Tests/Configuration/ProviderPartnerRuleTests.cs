using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

/// <summary>The provider ids are the process's own (ConfigConstants): tests that load a provider list run one at a time.</summary>
[Collection(nameof(ConfigConstants))]
public class ProviderPartnerRuleTests
{
    [Fact]
    public void AGenericRtspDeviceTakesItsProviderIdFromTheServersList()
    {
        var rtspId = Guid.NewGuid();
        ManualDeviceCreation sent = null;
        var service = Fake<ICameraAndDeviceService>.With(new()
        {
            ["GetNVRProviders"] = _ => Task.FromResult<List<NVRProviders>?>(
                [new NVRProviders { Id = Guid.NewGuid(), Name = "ONVIF" }, new NVRProviders { Id = rtspId, Name = "GenericRTSP" }]),
            ["CreateDevice"] = a => { sent = (ManualDeviceCreation)a[1]; return Task.FromResult(new CreateServerRespModel { Id = Guid.NewGuid() }); }
        });
        var vm = new ManualDevicesVm(service, [new NVRInfoVm { Id = Guid.NewGuid() }]);

        vm.SelectedNVRProvider = vm.NVRProviders[1];
        vm.IpAddress = "10.0.0.8";
        vm.VideoSources[0].StreamUris[0].StreamUri = "main";
        vm.ApplyCommand.Execute();

        var device = Assert.IsType<GenericDeviceCreation>(sent);
        Assert.Equal(rtspId, device.ProviderId);
        Assert.Equal(["rtsp://10.0.0.8:554/main"], device.GenericVideoSources.Single().StreamsUri);
        var shown = new DeviceInfoVm();
        shown.LoadModel(new Device { Id = Guid.NewGuid(), ProviderId = rtspId });
        Assert.Equal("GenericRTSP", shown.DeviceType);
    }
}

/*
 * Tests the manual device form over a faked ICameraAndDeviceService. It covers which recorder
 * providers the form offers, the generic RTSP device it builds, and how it reacts when the server
 * refuses or accepts a new device. The collection attribute keeps these tests from running in
 * parallel with others in the ConfigConstants collection.
 */
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Constants;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Configuration;

[Collection(nameof(ConfigConstants))]
public class CamerasTests
{
    [Fact]
    public void ManualAddOffersTheRecorderProvidersAndBuildsAGenericRtspDevice()
    {
        var rtspId = Guid.NewGuid();
        var service = Fake<ICameraAndDeviceService>.With(new()
        {
            ["GetNVRProviders"] = _ => Task.FromResult<List<NVRProviders>?>(
            [
                new NVRProviders { Id = Guid.NewGuid(), Name = "ONVIF" },
                new NVRProviders { Id = Guid.NewGuid(), Name = "LocalSerialPort" },
                new NVRProviders { Id = Guid.NewGuid(), Name = "Adam" },
                new NVRProviders { Id = rtspId, Name = "GenericRTSP" }
            ])
        });
        // The form reads its providers from the service as soon as it is built; it is given one
        // recorder.
        var vm = new ManualDevicesVm(service, [new NVRInfoVm { Id = Guid.NewGuid() }]);

        // LocalSerialPort is left out and Adam is shown as ADAM-6050; the first provider is
        // preselected, and the port starts at 80.
        Assert.Equal(["ONVIF", "ADAM-6050", "GenericRTSP"], vm.NVRProviders.Select(v => v.Name));
        Assert.Equal("ONVIF", vm.SelectedNVRProvider.Name);
        Assert.Equal(80, vm.Port);

        vm.SelectedNVRProvider = vm.NVRProviders[2];
        vm.IpAddress = "10.0.0.5";
        vm.VideoSources[0].StreamUris[0].StreamUri = "main";
        var device = (GenericDeviceCreation)vm.GetGenericDevice();

        Assert.True(vm.IsGenericVisible);
        Assert.Equal(rtspId, device.ProviderId);
        Assert.Equal(["rtsp://10.0.0.5:554/main"], device.GenericVideoSources.Single().StreamsUri);
        Assert.Empty(device.GenericAudioSources);
        // The server's id is the generic RTSP provider's from now on: a device of it shows as such.
        var shown = new DeviceInfoVm();
        shown.LoadModel(new Device { Id = Guid.NewGuid(), ProviderId = rtspId });
        Assert.Equal("GenericRTSP", shown.DeviceType);
    }

    [Fact]
    public void ManualAddKeepsTheFormWhenTheServerRefusesAndClearsItOnceAdded()
    {
        ManualDeviceCreation sent = null;
        // The handler returns whatever answer holds at call time, so the reassignment below
        // changes the next reply.
        var answer = new CreateServerRespModel { Message = "Device already exists" };
        var service = Fake<ICameraAndDeviceService>.With(new()
        {
            ["GetNVRProviders"] = _ => Task.FromResult<List<NVRProviders>?>([new NVRProviders { Id = Guid.NewGuid(), Name = "ONVIF" }]),
            ["CreateDevice"] = a => { sent = (ManualDeviceCreation)a[1]; return Task.FromResult(answer); }
        });
        var vm = new ManualDevicesVm(service, [new NVRInfoVm { Id = Guid.NewGuid() }]);

        vm.IpAddress = "10.0.0";
        // A three-part address is not a valid IPv4 address, so Apply is disabled.
        Assert.False(vm.ApplyCommand.CanExecute());

        vm.IpAddress = "10.0.0.7";
        vm.UserName = "admin";
        vm.Password = "pw";
        vm.ApplyCommand.Execute();

        // The password field carries a Basic-scheme value instead of the typed password, and the
        // port stays at its default of 80.
        Assert.Equal("Basic YWRtaW46cHc=", sent.Credentials.Password);
        Assert.Equal(80, sent.EndPoint.Port);
        // A reply with a Message and no Id is shown as the error, and the form stays filled in.
        Assert.Equal("Device already exists", vm.ErrorMessage);
        Assert.Equal("10.0.0.7", vm.IpAddress);

        answer = new CreateServerRespModel { Id = Guid.NewGuid() };
        vm.ApplyCommand.Execute();

        // A reply with an Id clears the form.
        Assert.Equal(string.Empty, vm.IpAddress);
        Assert.Equal(string.Empty, vm.UserName);
    }
}

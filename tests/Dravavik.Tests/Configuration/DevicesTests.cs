/*
 * Checks loading and validation in four configuration view models: a discovered device's address
 * list, a restore target recorder's address and credentials, a role's feature permission, and a
 * user's name. Each test builds its view model straight from a model.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Resources;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Maintenance.Restore;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;
using Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;
using Dravavik.Configuration.ViewModels.UserManagement.UserManager.User;
using Xunit;

namespace Dravavik.Tests.Configuration;

public class DevicesTests
{
    [Fact]
    public void DiscoveredDeviceOffersOnlyItsReachableIpv4Addresses()
    {
        var device = new DiscoverdDevicesVm();
        device.LoadModel(new DiscoveredDeviceInfo
        {
            DeviceDetails = new DeviceDetails
            {
                Name = "cam",
                EndPoints =
                [
                    new EndPoint { Host = "169.254.10.2", Port = 80 },
                    new EndPoint { Host = "fe80::1", Port = 80 },
                    new EndPoint { Host = "192.168.1.20", Port = 8080 }
                ]
            }
        }, "10.0.0.1");

        // The link-local IPv4 and IPv6 endpoints are dropped, and the remaining one is listed as
        // host:port.
        Assert.Equal(["192.168.1.20:8080"], device.IPAddressList);
        // With only one address left, that address is preselected.
        Assert.True(device.IsSingleIp);
        Assert.Equal("192.168.1.20:8080", device.SelectedIPAddress);
    }

    [Fact]
    public void RestoreTargetNvrNeedsAnIpv4AddressAndBothCredentials()
    {
        var nvr = new NvrVm();
        nvr.LoadModel(new Nvr { Id = Guid.NewGuid(), Name = "nvr", EndPoint = new EndPoint { Host = "10.0.0.5", Port = 80 } });
        // Loaded without credentials, the recorder is in error.
        Assert.True(nvr.HasError);

        nvr.UserName = "admin";
        nvr.Password = "secret";
        Assert.False(nvr.HasError);

        // A three-part address puts it back in error even with both credentials set.
        nvr.IpAddress = "10.0.0";
        Assert.True(nvr.HasError);
    }

    [Fact]
    public void RoleFeatureIsAllowedOnlyThroughItsControllerEntry()
    {
        var feature = new FeatureInfoVm { Id = "export" };
        feature.LoadModel(new AuthorizationRole
        {
            FeaturePermission = [new FeaturePermission { FeatureId = "export", Permission = FeaturePermissionKind.ReadWrite }]
        });

        // A ReadWrite permission on the matching feature id enables the feature but leaves IsAllow
        // false, with ExtraData set to All.
        Assert.True(feature.IsEnable);
        Assert.False(feature.IsAllow);
        Assert.Equal("All", feature.ExtraData);
    }

    [Fact]
    public void UserNameMayNotBeBlank()
    {
        // A name made only of spaces counts as blank.
        var user = new BaseUserDetailVm { UserName = "   " };
        Assert.True(user.HasErrors);

        user.UserName = "operator";
        Assert.False(user.HasErrors);
    }
}

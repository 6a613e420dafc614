using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Services;
using Dravavik.Tests.Bootstrapper;
using Xunit;

namespace Dravavik.Tests.Common;

/// <summary>
/// The permissions AuthZService works out from the licence, the user's permissions and the
/// accounts, as each update of the three arrives.
/// </summary>
public class AuthZTests
{
    [Fact]
    public void MonitorGrantIsWithdrawnWhenAnUpdateNoLongerCarriesIt()
    {
        var licence = new Subject<ExtendedLicenseInfo>();
        var permissions = new Subject<UserPermissions>();
        var accounts = new Subject<List<UserAccount>>();
        var authZ = new AuthZService(
            Fake<IGenericService>.With(new() { ["get_UserPermissionsStream"] = _ => permissions, ["get_UserAccounts"] = _ => accounts }),
            Fake<ILicenseService>.With(new() { ["get_LicenseInfoStream"] = _ => licence }),
            Fake<IAuthService>.With(new() { ["get_Username"] = _ => "operator" }));
        var account = new List<UserAccount> { new() { Credentials = new Credentials { Username = "operator" } } };

        licence.OnNext(new ExtendedLicenseInfo());
        accounts.OnNext(account);
        permissions.OnNext(new UserPermissions { Features = [new Feature { FeatureName = "ControlledMonitors", Permission = FeaturePermissionKind.ReadWrite, ExtraData = "1,2" }] });
        Assert.Equal((true, false, true), (authZ.AllowControlledMonitors(1), authZ.AllowControlledMonitors(3), authZ.AllowSendToAll));

        // The administrator takes the monitor grant away: the next update has no such feature.
        licence.OnNext(new ExtendedLicenseInfo());
        accounts.OnNext(account);
        permissions.OnNext(new UserPermissions { Features = [new Feature { FeatureName = "Monitoring", Permission = FeaturePermissionKind.ReadWrite }] });
        Assert.Equal((false, false), (authZ.AllowControlledMonitors(1), authZ.AllowSendToAll));
    }
}

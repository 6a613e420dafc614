using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Services;
using Dravavik.Tests.Bootstrapper;
using Dravavik.Vax;
using Dravavik.Vax.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace Dravavik.Tests.Vax;

/// <summary>
/// The VAX tab shows the access-control page of the VAX partner that the partner list names, under the VAX licence.
/// </summary>
[Collection(nameof(ContainerLocator))]
public class VaxConfigTests
{
    [Fact]
    public void VaxPartnerAddressOpensTheTabUntilThePartnerIsGone()
    {
        var container = new UnityContainerExtension();
        container.Instance.RegisterInstance<ILoggerFactory>(new LoggerFactory());
        ContainerLocator.SetContainerExtension(container);
        var partners = new Subject<List<ExternalPartner>>();
        var events = new EventAggregator();
        var tab = new VaxModuleVm(events) { VaxContentVm = new VaxContentVm(Fake<INotificationService>.Create().Service) };
        var licence = new Subject<LicenseInfo>();
        var allowed = false;
        var authZ = Fake<IAuthZService>.With(new() { ["get_AuthUpdateStream"] = _ => licence, ["get_LicAllowVAXAccessControl"] = _ => allowed });
        using var publisher = VaxModule.PublishVaxConfig(Fake<IResourceService>.With(new() { ["get_ExternalPartnersStream"] = _ => partners }), authZ, events);

        // Without the VAX access-control licence the partner opens nothing; the licence arriving later does.
        licence.OnNext(new LicenseInfo());
        partners.OnNext([new ExternalPartner { Name = "LPR" }, new ExternalPartner { Name = "VAX", PartnerDevice = new PartnerDevice { EndPoint = new EndPoint { Host = "vax.local", Port = 8443 } } }]);
        Assert.False(tab.IsVisible);
        allowed = true;
        licence.OnNext(new LicenseInfo());
        Assert.Equal((true, true, "https://vax.local:8443/index.html"), (tab.IsVisible, tab.VaxContentVm.IsEnabled, tab.VaxContentVm.Url));

        // The empty list of a logout hides the tab.
        partners.OnNext([]);
        Assert.Equal((false, false), (tab.IsVisible, tab.VaxContentVm.IsEnabled));
    }
}

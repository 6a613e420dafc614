/*
 * Shows the Events Framework entry under Resources. IsLicensed follows the events-framework server
 * license each time the authorization stream updates. Handle only writes a navigation audit entry.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Helper;

namespace Dravavik.Configuration.ViewModels.Resources.EventsFramework;

internal class EFConfigVm : ConfigSectionBaseVm
{
    public EFConfigVm()
    {
        DisplayName = "Events Framework";
        IconKey = ConfigIconKeys.EventsFramework;
        SectionCategory = SectionCategory.Resources;
        Order = 3;
        ValidateLicense();
    }

    private void ValidateLicense()
    {
        GetAuthZStream();
        _authZService.AuthUpdateStream
            .Subscribe(l => IsLicensed = _authZService.LicAllowEventsFrameworkServer);
    }

    public override async Task Handle(object metaInfo)
    {
        await _auditLogger.Log("ConfigEventsFramework", "Navigation", "Click",
            string.Format("Clicked to: {0}", "EventsFramework")
        );
    }
}

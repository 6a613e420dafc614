using System;
using System.Collections.Generic;
using System.Configuration;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.Constants
{
    /// <summary>
    /// The server's ids of the device providers that the device pages treat apart from ONVIF. The ids
    /// are the server's own: each is taken from the server's provider list (GET /nvrs/{id}/providers) by
    /// its name once the devices section or the manual add form has loaded it, and until then read from
    /// the client's appSettings ("&lt;Name&gt;ProviderId"). One that is not set is Guid.Empty and matches
    /// no provider: such devices are shown and added as ONVIF. No list names the net gateway's provider, so its id stays the setting.
    /// </summary>
    public static class ConfigConstants
    {
        public static Guid EventsFramework { get; private set; } = ReadProviderId(nameof(EventsFramework));
        public static Guid GenericRtsp { get; private set; } = ReadProviderId(nameof(GenericRtsp));
        public static Guid Adam { get; private set; } = ReadProviderId(nameof(Adam));
        public static Guid Mobile { get; private set; } = ReadProviderId(nameof(Mobile));
        public static Guid ValnebexNet { get; private set; } = ReadProviderId(nameof(ValnebexNet));

        private static Guid ReadProviderId(string name) =>
            Guid.TryParse(ConfigurationManager.AppSettings[name + "ProviderId"], out var id) ? id : Guid.Empty;

        /// <summary>
        /// Takes the ids of the providers that the list names (ADAM as the server names it or as the manual add
        /// form renames it, "ADAM-6050").
        /// </summary>
        public static void LoadProviderIds(IEnumerable<NVRProviders> providers)
        {
            foreach (var provider in providers)
            {
                switch (provider.Name?.ToUpperInvariant())
                {
                    case "EVENTSFRAMEWORK": EventsFramework = provider.Id; break;
                    case "GENERICRTSP": GenericRtsp = provider.Id; break;
                    case "ADAM":
                    case "ADAM-6050": Adam = provider.Id; break;
                    case "MOBILE": Mobile = provider.Id; break;
                }
            }
        }
    }
}

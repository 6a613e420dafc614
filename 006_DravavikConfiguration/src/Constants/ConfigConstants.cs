using System;
using System.Configuration;

namespace Dravavik.Configuration.Constants
{
    /// <summary>
    /// The server's ids of the device providers that the device pages treat apart from ONVIF. The ids
    /// are the server's own, so they are read from the client's appSettings ("&lt;Name&gt;ProviderId").
    /// One that is not set is Guid.Empty and matches no provider: such devices are shown and added as ONVIF.
    /// </summary>
    public static class ConfigConstants
    {
        public static readonly Guid EventsFramework = ReadProviderId(nameof(EventsFramework));
        public static readonly Guid GenericRtsp = ReadProviderId(nameof(GenericRtsp));
        public static readonly Guid Adam = ReadProviderId(nameof(Adam));
        public static readonly Guid Mobile = ReadProviderId(nameof(Mobile));
        public static readonly Guid ValnebexNet = ReadProviderId(nameof(ValnebexNet));

        private static Guid ReadProviderId(string name) =>
            Guid.TryParse(ConfigurationManager.AppSettings[name + "ProviderId"], out var id) ? id : Guid.Empty;
    }
}

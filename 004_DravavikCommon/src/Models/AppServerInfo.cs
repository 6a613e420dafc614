/*
 * Describes an application server's identity, versions, timeouts and clock, mostly as text fields.
 * VersionInfo holds a four-part version. ToString writes it as Major.Minor.Build.Revision joined
 * by dots, TryParse reads that dotted text back, and CompareTo orders two versions one part at a
 * time.
 */
using System;

namespace Dravavik.Common.Models
{
    public class AppServerInfo
    {
        public bool ConnectingViaGateway { get; set; }
        public string CreateTime { get; set; }
        public VersionInfo DBVersion { get; set; }
        public string Id { get; set; }
        public bool IsRedundancyLicense { get; set; }
        public string LastUpdateTime { get; set; }
        public string Name { get; set; }
        public string SessionTimeout { get; set; }
        public SystemTimeAppServer SystemTime { get; set; }
        public string SystemType { get; set; }
        public VersionInfo SystemVersion { get; set; }
        public string TokenTimeout { get; set; }
        public VersionInfo VmsVersion { get; set; }
    }
    public class SystemTimeAppServer
    {
        public string LocalTime { get; set; }
        public string TimeZone { get; set; }
        public string UtcTime { get; set; }
    }

    public class VersionInfo
    {
        public int Build { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Revision { get; set; }
        public override string ToString()
        {
            return $"{Major}.{Minor}.{Build}.{Revision}";
        }

        public static bool TryParse(string versionInfo, out VersionInfo info)
        {
            info = new VersionInfo();
            try
            {
                if (!string.IsNullOrWhiteSpace(versionInfo))
                {
                    var split = versionInfo.Split('.');
                    info.Major = int.Parse(split[0]);
                    info.Minor = int.Parse(split[1]);
                    info.Build = int.Parse(split[2]);
                    info.Revision = int.Parse(split[3]);
                    return true;
                }
            }
            catch (Exception) { } // ignore

            return false;
        }

        public int CompareTo(VersionInfo value)
        {
            if (this == value)
            {
                return 0;
            }

            if (value == null)
            {
                return 1;
            }

            if (Major == value.Major)
            {
                if (Minor == value.Minor)
                {
                    if (Build == value.Build)
                    {
                        if (Revision == value.Revision)
                            return 0;

                        return Revision > value.Revision ? 1 : -1;
                    }

                    return Build > value.Build ? 1 : -1;
                }

                return Minor > value.Minor ? 1 : -1;
            }

            return Major > value.Major ? 1 : -1;
        }
    }
}

/*
 * Per-device on-screen display settings, with overall enable and support flags plus one
 * DateSetting and one DeviceNameSetting block. The two blocks have the same fields: each has its
 * own enable flag, plain text value, token, configuration token and OSD type. Both blocks stay
 * null until set.
 */
namespace Dravavik.Common.Models.Partners
{
    public class OverlaySetting
    {
        public string DeviceId { get; set; }
        public bool OSDEnable { get; set; }
        public bool OSDSupport { get; set; }
        public DateSetting DateSetting { get; set; }
        public DeviceNameSetting DeviceNameSetting { get; set; }

        public OverlaySetting()
        {
        }
    }
    public class DateSetting
    {
        public bool Enable { get; set; }
        public string PlainTextValue { get; set; }
        public string Token { get; set; }
        public string ConfigurationToken { get; set; }
        public string OSDType { get; set; }

        public DateSetting()
        {
        }
    }

    public class DeviceNameSetting
    {
        public bool Enable { get; set; }
        public string PlainTextValue { get; set; }
        public string Token { get; set; }
        public string ConfigurationToken { get; set; }
        public string OSDType { get; set; }

        public DeviceNameSetting()
        {
        }
    }
}

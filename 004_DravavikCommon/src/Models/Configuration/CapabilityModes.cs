using System.ComponentModel;

namespace Dravavik.Common.Models.Configuration
{
    /// <summary>
    /// Device Types 
    /// </summary>
    public enum DeviceType {
        /// <summary>
        /// Device is zero and is the default kind.
        /// </summary>
        Device,
        NVR,
        RNVR,
        VICONAIS,
        ValnebexNetGateway
    }

    /// <summary>
    /// Network modes.
    /// </summary>
    public enum NetworkModes
    {
        /// <summary>
        /// IPv4 is zero and is the default mode.
        /// </summary>
        IPv4,
        IPv4AndIPv6,
        IPv6
    }

    /// <summary>
    /// The IPv6 DHCP mode.
    /// </summary>
    public enum IPv6DHCPMode
    {
        /// <summary>
        /// Auto is zero and is the default mode.
        /// </summary>
        Auto,
        Stateful,
        Stateless,
        Off
    }

    /// <summary>
    /// Service version.
    /// </summary>
    public enum ServiceVersion
    {
        /// <summary>
        /// None is zero; Description holds the display text shown for the other members.
        /// </summary>
        None,
        [Description("Profile S (Legacy)")]
        ProfileS,
        [Description("Profile T")]
        ProfileT
    }

    /// <summary>
    /// Event handling mode.
    /// </summary>
    public enum EventModes
    {
        /// <summary>
        /// Zero is the automatic choice, so a default value selects pull point when available; the
        /// Description gives its display name "Auto".
        /// </summary>
        [Description("Auto")]
        PullPointIfAvailable = 0,
        None = 1,
        [Description("Base Notification")]
        BaseNotification = 2,
        [Description("Pull Point")]
        PullPoint = 3
    }

    /// <summary>
    /// Security modes.
    /// </summary>
    public enum SecurityModes
    {
        /// <summary>
        /// Zero allows both protocols, so a default value does not force HTTPS.
        /// </summary>
        HttpAndHttps = 0,
        HttpsOnly
    }

    /// <summary>
    /// Stream protocol type.
    /// </summary>
    public enum StreamProtocol
    {
        /// <summary>
        /// Numbered implicitly from zero in this order.
        /// </summary>
        RtspInterleaved,
        RtspMulticast,
        RtspOverHttp,
        RtspUnicast
    }

    /// <summary>
    /// Addressing version.
    /// </summary>
    public enum Version
    {
        /// <summary>
        /// Same members and order as IpVersion, so the numbers match between them.
        /// </summary>
        IPv4,
        IPv6,
        Unknown
    }

    /// <summary>
    /// Recording type.
    /// </summary>
    public enum RecordingType
    {
        /// <summary>
        /// Numbered implicitly from zero; keep the order to keep stored values.
        /// </summary>
        ContinuesRecordingSettings,
        EventRecordingSettings,
        BoostRecordingSettings
    }
}

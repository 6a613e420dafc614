using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Dravavik.Configuration.Models;

/// <summary>
/// A stored credential set, tagged with the vendor it applies to.
/// </summary>
public class AvailableCredential
{
    public Credentials Credentials { get; set; }
    public string Id { get; set; }
    public string Vendor { get; set; }
}

/// <summary>
/// Base type for quick-start IP settings. IpType tells which settings shape is meant.
/// </summary>
public class BaseIPSetting
{
    public string IpType { get; set; }
}

/// <summary>
/// Address-range settings used to assign device IPs during quick start.
/// </summary>
public class IpSettings : BaseIPSetting
{
    /// <summary>
    /// Gets or sets the application server IP address.
    /// </summary>
    public string AppServerIP { get; set; }

    /// <summary>
    /// Gets or sets the default gateway IP address.
    /// </summary>
    public string DefaultGateway { get; set; }

    /// <summary>
    /// Gets or sets the list of DNS server IP addresses.
    /// </summary>
    public List<string> DNS { get; set; }

    /// <summary>
    /// Gets or sets the ending IP address of the IP range.
    /// </summary>
    public string EndRange { get; set; }

    /// <summary>
    /// Gets or sets the starting IP address of the IP range.
    /// </summary>
    public string StartRange { get; set; }

    /// <summary>
    /// Gets or sets the number of subnet bits for the IP range.
    /// </summary>
    public int SubnetBits { get; set; }
}

public class QuickStartModel
{
    public List<AvailableCredential> AvailableCredentials { get; set; }

    /// <summary>
    /// Left out of the JSON when null, so no password field is sent unless one was set.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string DefaultAdminPassword { get; set; }

    public List<DiscoveredDeviceInfo> Devices { get; set; }

    /// <summary>
    /// Declared as the base type. Json.NET writes the runtime type's fields, but on reading it
    /// builds only a BaseIPSetting, so IpSettings fields are dropped.
    /// </summary>
    public BaseIPSetting IpSettings { get; set; }

    public bool IsOfflineConfiguration { get; set; }

    /// <summary>
    /// NVRs are listed apart from the other discovered devices.
    /// </summary>
    public List<DeviceDetails> NVRs { get; set; }
}

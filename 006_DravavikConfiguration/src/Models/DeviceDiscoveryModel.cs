/*
 * Holds device discovery results as lists of discovered devices and NVRs, and a quick setup report
 * with application server errors, an IP change flag and one ServerReport per server. A
 * ServerReport records whether the server was added, whether its IP or credentials changed, its
 * errors, its new network interface and its old endpoints. Address1, LinkLocal,
 * NewNetworkInterface and OldEndpoint keep flags, ports and subnet bits as strings, unlike the int
 * and bool fields of Address and QuickConfigModel. NewNetworkInterface reuses the IPv4 and IPv6
 * classes.
 */
using Dravavik.Common.Models.Configuration;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class Devices
{
    public DeviceDetails Device { get; set; }
    public List<string> DiscoveredBy { get; set; }
}

public class DeviceDiscovery
{
    public List<DiscoveredDeviceInfo> Devices { get; set; }
    public List<DeviceDetails> NVRs { get; set; }
}

public class Address1
{
    public string IPAddress { get; set; }
    public string SubnetBits { get; set; }
}

public class LinkLocal
{
    public string IPAddress { get; set; }
    public string SubnetBits { get; set; }
}

public class NewNetworkInterface
{
    public string Enabled { get; set; }
    public string HostName { get; set; }
    public IPv4 IPv4 { get; set; }
    public IPv6 IPv6 { get; set; }
    public string MacAddress { get; set; }
    public string Name { get; set; }
    public string NetworkInterfaceId { get; set; }
}

public class OldEndpoint
{
    public string Host { get; set; }
    public string Port { get; set; }
    public string Secured { get; set; }
    public string Version { get; set; }
}

public class QuickSetupReport
{
    public List<string> ApplicationServerErrors { get; set; }
    public bool ApplicationServerIpChanged { get; set; }
    public List<ServerReport> Servers { get; set; }
}

public class ServerReport
{
    public bool Added { get; set; }
    public bool CredentialsChanged { get; set; }
    public List<string> Errors { get; set; }
    public string Id { get; set; }
    public bool IpChanged { get; set; }
    public NewNetworkInterface NewNetworkInterface { get; set; }
    public List<OldEndpoint> OldEndpoints { get; set; }
    public DeviceType Type { get; set; }
    public string Uuid { get; set; }
}

using System.Collections.Generic;


namespace Dravavik.Configuration.Models;

/// <summary>
///     Represents a NetworkInterface model for quick config.
/// </summary>
public class QuickConfigModel
{
    /// <summary>
    ///     Gets or sets a value indicating whether the NetworkInterface is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    ///     Gets or sets the host name of the NetworkInterface.
    /// </summary>
    public string HostName { get; set; }

    /// <summary>
    ///     Gets or sets the IPv4 configuration of the NetworkInterface.
    /// </summary>
    public IPv4 IPv4 { get; set; }

    /// <summary>
    ///     Gets or sets the IPv6 configuration of the NetworkInterface.
    /// </summary>
    public IPv6 IPv6 { get; set; }

    /// <summary>
    ///     Gets or sets the MAC address of the NetworkInterface.
    /// </summary>
    public string MacAddress { get; set; }

    /// <summary>
    ///     Gets or sets the name of the NetworkInterface.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///     Gets or sets the unique identifier of the NetworkInterface.
    /// </summary>
    public string NetworkInterfaceId { get; set; }
}

/// <summary>
///     Represents an IP address model with subnet bits.
/// </summary>
public class Address
{
    /// <summary>
    ///     Gets or sets the IP address.
    /// </summary>
    public string IPAddress { get; set; }

    /// <summary>
    ///     Gets or sets the subnet bits.
    /// </summary>
    public int SubnetBits { get; set; }
}

/// <summary>
///     Represents an IPv4 configuration model.
/// </summary>
public class IPv4
{
    /// <summary>
    ///     Gets or sets a value indicating whether DHCP (Dynamic Host Configuration Protocol) is enabled.
    /// </summary>
    public bool DHCP { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether IPv4 is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    ///     Gets or sets the list of IPv4 addresses.
    /// </summary>
    public List<Address> Addresses { get; set; }

    /// <summary>
    ///     Gets or sets the list of default gateway addresses.
    /// </summary>
    public List<string> DefaultGateways { get; set; }

    /// <summary>
    ///     Gets or sets the list of DNS (Domain Name System) addresses.
    /// </summary>
    public List<string> DNSAddresses { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether DNS requests should be sent to DHCP addresses.
    /// </summary>
    public bool DnsFromDhcp { get; set; }
}

/// <summary>
///     Represents an IPv6 configuration model.
/// </summary>
public class IPv6
{
    /// <summary>
    ///     Gets or sets the IPv6 DHCP (Dynamic Host Configuration Protocol) mode.
    /// </summary>
    public string IPv6DhcpMode { get; set; }

    /// <summary>
    ///     Gets or sets the list of link-local IPv6 addresses.
    /// </summary>
    public List<Address> LinkLocal { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether to accept Router Advertisement (RA) for dynamic address assignment.
    /// </summary>
    public bool AcceptRouterAdvertisement { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether IPv6 is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    ///     Gets or sets the list of IPv6 addresses.
    /// </summary>
    public List<Address> Addresses { get; set; }

    /// <summary>
    ///     Gets or sets the list of default gateway addresses.
    /// </summary>
    public List<string> DefaultGateways { get; set; }

    /// <summary>
    ///     Gets or sets the list of DNS (Domain Name System) addresses.
    /// </summary>
    public List<string> DNSAddresses { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether DNS requests should be sent to DHCP addresses.
    /// </summary>
    public bool DnsFromDhcp { get; set; }
}

/*
 * Presents one discovered device for selection. LoadModel turns the device's endpoints into
 * "host:port" choices, keeping only dotted IPv4 hosts and dropping link-local 169.254.x.x hosts on
 * port 80. It then derives the flags and default choice the view binds to, and copies Model and
 * Uuid from the discovery result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

public class DiscoverdDevicesVm : LocaleVm
{
    #region Properties

    public List<string> IPAddressList
    {
        get;
        set => SetProperty(ref field, value);
    } = [];

    public string SelectedIPAddress
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string Model { get; set; }

    public string Uuid { get; set; }

    public DeviceType DeviceType { get; set; }

    public bool IsSelected
    {
        get;
        set => SetProperty(ref field, value);
    }

    public new bool IsSingleIp
    {
        get;
        set => SetProperty(ref field, value);
    }

    public bool IsIpv4 { get; set; }

    public string SelectedNvr { get; set; }

    public ICommand SelectDisRowCheckCommand { get; set; }

    #endregion

    #region Methods
    public static bool IsValidIP(string ipAddress)
    {
        const string pattern = @"^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
        return Regex.IsMatch(ipAddress, pattern);
    }

    /// <summary>
    /// Unlike IsValidIP, IPAddress.TryParse also accepts IPv6 and shortened IPv4 forms such as
    /// "10.1".
    /// </summary>
    public bool CheckValidIP(string input)
    {
        // Attempt to parse the input as an IP address
        return IPAddress.TryParse(input, out _);
    }

    public void LoadModel(DiscoveredDeviceInfo discoveredDeviceInfo, string selectedNvrIp)
    {
        SelectedNvr = selectedNvrIp;
        IPAddressList = discoveredDeviceInfo.DeviceDetails.EndPoints
               .Where(v =>
                      IsValidIP(v.Host) && !(v.Host.StartsWith("169.254.") && v.Port == 80))
               .Select(v => $"{v.Host}:{v.Port}")
               .ToList();
        // IsIpv4 is true when at least one endpoint survived the filter, and IsSingleIp when
        // exactly one did. SelectedIPAddress falls back to null on an empty list.
        IsIpv4 = IPAddressList.Any();
        IsSingleIp = IPAddressList.Count == 1;
        SelectedIPAddress = IPAddressList.FirstOrDefault();
        Model = discoveredDeviceInfo.DeviceDetails.Name;
        Uuid = discoveredDeviceInfo.DeviceDetails.Uuid;
    }

    #endregion
}

/*
 * Gateway shapes. GatewayModel has one EndPoint and an Id, CreateGatewayModel takes a list of
 * EndPoints with an untyped DiscoveryUuid, and GatewayDeviceModel adds a Group and a ProviderId
 * for a device.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Partners;

namespace Dravavik.Configuration.Models;

public class GatewayModel
{
    public Credentials Credentials { get; set; }
    public EndPoint EndPoint { get; set; }
    public Guid Id { get; set; }
}

public class CreateGatewayModel
{
    public Credentials Credentials { get; set; }
    public object DiscoveryUuid { get; set; }
    public List<EndPoint> EndPoints { get; set; }
}

public class GatewayDeviceModel
{
    public Credentials Credentials { get; set; }
    public EndPoint EndPoint { get; set; }
    public string Group { get; set; }
    public Guid ProviderId { get; set; }
}

public class GatewayDeviceCred
{
    public Credentials Credentials { get; set; }
}

public class GatewayNotificationModel
{
    public string Name { get; set; }
    public GatewayNotificationData Data { get; set; }
}

/// <summary>
/// This type extends DeviceInfo with child ids, a partner id, a provider id and overlay settings;
/// ProviderId is nullable here, unlike in GatewayDeviceModel.
/// </summary>
public class GatewayNotificationData : DeviceInfo
{
    public List<object> ChildrenIds { get; set; }
    public string PartnerId { get; set; }
    public Guid? ProviderId { get; set; }
    public OverlaySetting OverlaySetting { get; set; }
}

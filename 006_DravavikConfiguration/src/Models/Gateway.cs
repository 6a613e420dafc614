/*
 * Data shapes for internet gateways and their settings. One class describes a whole gateway:
 * endpoint, vendor, version, name and id. A save shape holds one endpoint and a name, and an add
 * shape lists several endpoints under one name. The settings hold a mode plus the ports for HTTP,
 * HTTPS and RTSP streaming.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
#pragma warning disable CS8618, CS8625

namespace Dravavik.Configuration.Models;

public class InternetGatewayModel
{
    public EndPoint EndPoint { get; set; }
    public string Vendor { get; set; }
    public string Version { get; set; }
    public string Name { get; set; }
    public Guid Id { get; set; }
}

public class GatewaySaveModel
{
    public EndPoint EndPoint { get; set; }
    public string Name { get; set; }
}

public class AddGatewaysModel
{
    public List<EndPoint> EndPoints { get; set; }
    public string Name { get; set; }
}

public class Protocol
{
    public int Port { get; set; }
}

/// <summary>
/// Inherits the port from Protocol and adds the certificate options, so GatewaySetting.Https
/// carries its port along with those choices.
/// </summary>
public class Https : Protocol
{
    public string CertificateIssuedTo { get; set; }
    public bool UseSelfSignedCertificate { get; set; }
}

public class GatewaySetting
{
    public Protocol Http { get; set; }
    public Https Https { get; set; }
    public string Mode { get; set; }
    public Streaming Streaming { get; set; }
}

public class Streaming
{
    public Protocol Rtsp { get; set; }
}

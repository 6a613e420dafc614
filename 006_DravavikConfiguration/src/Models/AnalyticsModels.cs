/*
 * Shapes for Vax entries. VaxModel has an Id and a shared EndPoint type, while the update shapes
 * use VaxEndPoint with host, port and a Secured flag; VaxUpdateModels carries a list of endpoints
 * instead of one.
 */
using System;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.Models;

public class VaxModel
{
    public EndPoint EndPoint { get; set; }
    public string Vendor { get; set; }
    public string Name { get; set; }
    public Guid Id { get; set; }
}

public class VaxUpdateModel
{
    public VaxEndPoint EndPoint { get; set; }
    public string Name { get; set; }
    public string Vendor { get; set; }
}

public class VaxUpdateModels
{
    public System.Collections.Generic.List<VaxEndPoint> EndPoints { get; set; }
    public string Name { get; set; }
    public string Vendor { get; set; }
}

public class VaxEndPoint
{
    public string Host { get; set; }
    public int Port { get; set; }
    public bool Secured { get; set; }
}

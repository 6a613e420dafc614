/*
 * RedundencyModel lists nodes, each with an adapter, host, MAC and name, plus shared gateway, IP
 * address and subnet bits. ResponseRedundencyModel returns the same, with ResponseNode adding an
 * Id and an Active flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class RedundencyModel
{
    public List<Node> Nodes { get; set; }
    public Shared Shared { get; set; }
}

public class ResponseRedundencyModel
{
    public List<ResponseNode> Nodes { get; set; }
    public Shared Shared { get; set; }

    /// <summary>
    /// When SwitchTime is null it is left out of the serialized JSON.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? SwitchTime { get; set; }
}

public class Node
{
    public string AdapterName { get; set; }
    public string Host { get; set; }
    public string MacAddress { get; set; }
    public string Name { get; set; }
}

public class ResponseNode : Node
{
    public string Id { get; set; }
    public bool Active { get; set; }
}

public class Shared
{
    public string DefaultGateway { get; set; }
    public string IPAddress { get; set; }
    public int SubnetBits { get; set; }
}

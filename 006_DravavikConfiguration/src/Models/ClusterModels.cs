/*
 * CreateClutser holds a name and lists of NVR and RNVR ids. ClusterModel adds an Id and
 * PrimaryRNVR, and CreateClutserResponse returns only an Id.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class CreateClutser
{
    public string Name { get; set; }
    public List<Guid> NVRs { get; set; }

    public List<Guid> RNVRs { get; set; }
}
public class ClusterModel : CreateClutser
{
    public Guid Id { get; set; }
    public Guid PrimaryRNVR { get; set; }
}
public class CreateClutserResponse
{
    public Guid Id { get; set; }
}

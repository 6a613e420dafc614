/*
 * PartnerSelectedResources holds integer ID lists for four VAX resource kinds.
 * PartnerResourcePayload uses lowercase property names and types description as object.
 */
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class PartnerSelectedResources
{
    public List<int> VaxActionPlan { get; set; }
    public List<int> VaxDoor { get; set; }
    public List<int> VaxInput { get; set; }
    public List<int> VaxOutput { get; set; }
}

public class PartnerResourcePayload
{
    public object description { get; set; }
    public bool enabled { get; set; }
    public string name { get; set; }
    public bool visible { get; set; }
}

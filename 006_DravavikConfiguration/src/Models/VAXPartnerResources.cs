/*
 * Groups lists of VAX doors, inputs, outputs and action plans. PartnerSelectedResources holds
 * integer ID lists for the same four kinds.
 */
using Dravavik.Common.Models;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class VAXPartnerResources
{
    public List<VAXDoor> VaxDoor { get; set; }
    public List<VaxInput> VaxInput { get; set; }
    public List<VaxOutput> VaxOutput { get; set; }
    public List<VaxActionPlan> VaxActionPlan { get; set; }
}

/*
 * Describes an action plan with its customer, partition, plan type and high-security flag.
 * CreatedOn is a DateTime, while DeletedOn and Contents are typed object and accept values of any
 * shape.
 */
using System;

namespace Dravavik.Common.Models
{
    public class VaxActionPlan
    {
        public object Contents { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CustomerId { get; set; }
        public object DeletedOn { get; set; }
        public string Description { get; set; }
        public bool HighSecurity { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int PartitionId { get; set; }
        public ActionPlanType PlanType { get; set; }
    }
}

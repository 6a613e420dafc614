/*
 * Identifies an action plan by its integer id alone.
 */
namespace Dravavik.Common.Models.VAX
{
    public class VAXActionPlanModel
    {
        public int Id { get; set; }
    }
}

/*
 * Carries only the integer Id of an action plan.
 */
namespace Dravavik.Configuration.Models;

public class ActionPlan
{
    public int Id { get; set; }
}

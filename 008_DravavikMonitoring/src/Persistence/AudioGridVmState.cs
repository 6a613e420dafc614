/*
 * Subclasses GridVmState without adding members, so audio grids persist the same fields.
 */
namespace Dravavik.Monitoring.Persistence;

public class AudioGridVmState : GridVmState
{
    public AudioGridVmState()
    {
    }
}

/*
 * Saved tour state holding only an optional tour identifier.
 */
namespace Dravavik.Monitoring.Persistence;

public class TourVmState
{
    public Guid? Id { get; set; }
}

/*
 * Saved tab set: an ordered list of per-tab content states.
 */
namespace Dravavik.Monitoring.Persistence;

public class TabState
{
    public List<TabContentVmState> TabContentStates { get; set; }
}

/*
 * One tab's saved grid, audio grid and tour states, plus its VMDC-tab flag.
 */
namespace Dravavik.Monitoring.Persistence;

public class TabContentVmState
{
    public GridVmState GridVmState { get; set; }
    public AudioGridVmState AudioGridVmState { get; set; }
    public TourVmState TourVmState { get; set; }
    public bool IsVmdcTab { get; set; }
}

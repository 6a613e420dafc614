/*
 * Plain settable data holder for one dewarp view: display and action type, mount position, lens,
 * view configurations, provider and a 360-mode flag.
 */
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Models;
public class DewarpModel
{
    public string Name { get; set; }
    public ViewType DisplayType { get; set; }
    public DisplayActionType DisplayActionType { get; set; }
    public MountPosType MountPosType { get; set; }
    public string LensType { get; set; }
    public ViewConfig[] Position { get; set; }

    public string Provider { get; set; }
    public bool Is360ModeEnabled { get; set; }
}

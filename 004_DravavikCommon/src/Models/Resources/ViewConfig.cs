namespace Dravavik.Common.Models.Resources;

/// <summary>
/// The dewarped view of one cell of a fisheye layout: its pan, tilt and zoom.
/// </summary>
public class ViewConfig
{
    public int Cell { get; set; }
    public double Pan { get; set; }
    public double Tilt { get; set; }
    public double Zoom { get; set; }
}

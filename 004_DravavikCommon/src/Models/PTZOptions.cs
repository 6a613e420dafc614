/*
 * Describes pan-tilt-zoom capabilities as nested range objects. PTZOption groups the absolute,
 * continuous and relative move options with the focus and iris modes and the timeouts. Each move
 * type lists the same axes: focus, iris, pan, tilt and zoom. Each axis gives Position, Speed and
 * Distance, and each of those is a Min and Max pair. All limits are held as strings, so callers
 * must parse them before using them as numbers.
 */
namespace Dravavik.Common.Models
{
    /// <summary>
    /// The only move type that also carries PTZSpaces alongside its axes.
    /// </summary>
    public class AbsoluteMove
    {
        public Focus Focus { get; set; }
        public Iris Iris { get; set; }
        public Pan Pan { get; set; }
        public PTZSpaces PTZSpaces { get; set; }
        public Tilt Tilt { get; set; }
        public ZoomOption Zoom { get; set; }
    }

    public class ContinuesMove
    {
        public Focus Focus { get; set; }
        public Iris Iris { get; set; }
        public Pan Pan { get; set; }
        public Tilt Tilt { get; set; }
        public ZoomOption Zoom { get; set; }
    }

    /// <summary>
    /// A Min and Max pair kept as text, in the same shape as Position and SpeedOption.
    /// </summary>
    public class Distance
    {
        public string Max { get; set; }
        public string Min { get; set; }
    }

    public class Focus
    {
        public Position Position { get; set; }
        public SpeedOption Speed { get; set; }
        public Distance Distance { get; set; }
    }

    public class Iris
    {
        public Position Position { get; set; }
        public SpeedOption Speed { get; set; }
        public Distance Distance { get; set; }
    }

    public class Pan
    {
        public Position Position { get; set; }
        public SpeedOption Speed { get; set; }
        public Distance Distance { get; set; }
    }

    public class Position
    {
        public string Max { get; set; }
        public string Min { get; set; }
    }

    /// <summary>
    /// Names the coordinate spaces for generic positions, spherical positions and zoom, each as a
    /// plain string.
    /// </summary>
    public class PTZSpaces
    {
        public string PositionGenericSpace { get; set; }
        public string SphericalPositionSpace { get; set; }
        public string ZoomPositionSpace { get; set; }
    }

    /// <summary>
    /// Gives the timeout bounds as Min and Max strings, in the same form as the axis ranges.
    /// </summary>
    public class PtzTimeout
    {
        public string Max { get; set; }
        public string Min { get; set; }
    }

    public class RelativeMove
    {
        public Focus Focus { get; set; }
        public Iris Iris { get; set; }
        public Pan Pan { get; set; }
        public Tilt Tilt { get; set; }
        public ZoomOption Zoom { get; set; }
    }
    /// <summary>
    /// Top-level options object. Any part that is not set stays null, so readers must check each
    /// move type and range before going deeper.
    /// </summary>
    public class PTZOption
    {
        public AbsoluteMove AbsoluteMove { get; set; }
        public ContinuesMove ContinuesMove { get; set; }
        public string FocusMode { get; set; }
        public string IrisMode { get; set; }
        public string PtzOptimalTimeOut { get; set; }
        public PtzTimeout PtzTimeout { get; set; }
        public RelativeMove RelativeMove { get; set; }
    }

    public class SpeedOption
    {
        public string Max { get; set; }
        public string Min { get; set; }
    }

    public class Tilt
    {
        public Position Position { get; set; }
        public SpeedOption Speed { get; set; }
        public Distance Distance { get; set; }
    }

    public class ZoomOption
    {
        public Position Position { get; set; }
        public SpeedOption Speed { get; set; }
        public Distance Distance { get; set; }
    }
}

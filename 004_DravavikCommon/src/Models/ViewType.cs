namespace Dravavik.Common.Models;

/// <summary>
/// CustomPerimeter is pinned to 4 although it would be 3 by position, so value 3 has no name;
/// SelfieVertical follows as 5.
/// </summary>
public enum ViewType
{
    Single,
    Quad,
    Perimeter,
    CustomPerimeter = 4,
    SelfieVertical,
    // The Configuration module (006) uses this; it takes the unnamed value 3.
    PanoramaView = 3
}

/*
 * Docking position on a three-by-three grid, or None, which is the default value 0.
 */
namespace Dravavik.Common.UI.ViewModels
{
    public enum DockType
    {
        None,TopLeft,TopCenter,TopRight,MiddleLeft,Center,MiddleRight,BottomLeft,BottomCenter,BottomRight
    }
}

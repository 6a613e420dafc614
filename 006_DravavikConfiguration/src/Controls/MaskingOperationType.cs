/*
 * Masking operations: None, New, Move, and resizing from each of four edges and four corners.
 */
using System.Windows.Controls;

namespace Dravavik.Configuration.Controls
{
    public enum MaskingOperationType
    {
        None,
        New,
        Move,
        ResizeLeft,
        ResizeTop,
        ResizeRight,
        ResizeBottom,
        ResizeTopLeft,
        ResizeTopRight,
        ResizeBottomRight,
        ResizeBottomLeft,
    }
}

/*
 * When mouse wheel input is active: on focus, focus with hover, hover only, or Disabled.
 */
namespace Dravavik.Common.UI.Controls.DateTimePicker
{
    public enum MouseWheelActiveTrigger
    {
        Focused,
        FocusedMouseOver,
        MouseOver,
        Disabled
    }
}

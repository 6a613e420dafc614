/*
 * Left or right side choice for the date time picker.
 */
namespace Dravavik.Common.UI.Controls.DateTimePicker
{
    public enum Location
    {
        Left,
        Right
    }
}

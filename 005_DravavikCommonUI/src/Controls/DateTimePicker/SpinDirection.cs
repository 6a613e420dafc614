/*
 * Direction of a single spin step: Increase or Decrease.
 */
namespace Dravavik.Common.UI.Controls.DateTimePicker
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }
}

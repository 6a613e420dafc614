/*
 * Brush and date-range choices. The day-range members of EnumDateRangeKey carry their day count as
 * their value, for example Last7Days = 7; SelectDays (-1) and CustomRange (10) do not follow that
 * pattern.
 */
using Dravavik.Common.Models.Enums;

namespace Dravavik.Search.ViewModels
{
    public enum BrushColor
    {
        Red,
        Green,
        Blue,
    }

    public enum BrushSize
    {
        Small,
        Medium,
        Large,
    }

    public enum EnumDateRangeKey
    {
        SelectDays = -1,
        CustomRange = 10,
        Last1Day = 1,
        Last7Days = 7,
        Last14Days = 14,
        Last30Days = 30,
    }
}

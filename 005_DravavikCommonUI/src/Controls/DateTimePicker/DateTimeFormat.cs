namespace Dravavik.Common.UI.Controls.DateTimePicker
{
    /// <summary>
    /// In: Behavior  Contains the formats for the DateTime picker
    /// Out: NA
    /// </summary>
    public enum DateTimeFormat
    {
        /// <summary>
        /// Custom is 0 and so the default. Presumably it means a caller-given pattern is used
        /// instead of a standard one.
        /// </summary>
        Custom,
        FullDateTime,
        LongDate,
        LongTime,
        MonthDay,
        RFC1123,
        ShortDate,
        ShortTime,
        SortableDateTime,
        UniversalSortableDateTime,
        YearMonth
    }
}

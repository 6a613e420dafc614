namespace Dravavik.Common.UI.Controls.DateTimePicker
{
    /// <summary>
    /// In: Behavior  Mentions a date and time part in the text box
    /// Out: NA
    /// </summary>
    public enum DateTimePart
    {
        /// <summary>
        /// Other marks literal text between editable parts.
        /// </summary>
        Day,
        DayName,
        AmPmDesignator,
        Millisecond,
        Hour12,
        Hour24,
        Minute,
        Month,
        MonthName,
        Other,
        Period,
        TimeZone,
        Second,
        Year
    }
}

namespace Dravavik.Configuration.Models
{
    /// <summary>
    /// This enum specifies the different types of Schedule.
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// A separate type from Helper.ScheduleType with different members and order; qualify the
        /// namespace when both are in scope.
        /// </summary>
        Daily,
        Monthly,
        SpecificDate,
        Weekly,
        Yearly,

    }
}

namespace Dravavik.Search.Helpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// A time the server reports, shown in the computer's zone when the user chose local time,
        /// otherwise as the server gave it.
        /// </summary>
        public static DateTime GetLocalTime(this DateTime time, bool useLocalTime)
        {
            return useLocalTime ? time.ToLocalTime() : time;
        }
    }
}

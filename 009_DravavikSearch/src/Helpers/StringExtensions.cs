namespace Dravavik.Search.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null for an empty or null text, so that a fallback can follow with ??.
        /// </summary>
        public static string NullIfEmpty(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}

/*
 * Turns alarm search rows, whose dates arrive as text, into typed values. SearchResult, a Prism
 * BindableBase, parses text in the exact form yyyy-MM-ddTHH:mm:ss.FFF using the invariant culture,
 * and either formats the result for display or falls back to N/A. AlarmSearchResult builds its
 * nullable start and end dates from its text fields on first read and caches them.
 * AlarmSearchResultWrapper groups a batch of results with an IsFinalResult flag.
 */
using System;
using Newtonsoft.Json;
using Prism.Mvvm;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.Models.Search
{
    public class SearchResult : BindableBase
    {
        protected const string NA = "N/A";

        /// <summary>
        /// Formats the parsed value as day/month/year with a 12-hour clock and an AM/PM marker, so
        /// a time of 14:30:00 shows as 02:30:00 PM. Empty or unparsable text gives N/A, and so does
        /// text that parses to DateTime.MinValue, because that equals default.
        /// </summary>
        protected string GetDateTime(string dateTime)
        {
            DateTime convertedDateTime=GetDateTimeObject(dateTime);
            if (convertedDateTime!=default(DateTime))
            {
                return convertedDateTime.ToString("dd/MM/yyyy hh:mm:ss tt");
            }

            return NA;
        }

        /// <summary>
        /// Signals failure by returning default(DateTime) rather than a flag, so callers compare
        /// against default. The pattern has no zone part, so text with a trailing offset or Z fails
        /// to parse.
        /// </summary>
        protected DateTime GetDateTimeObject(string dateTime)
        {
            DateTime defaultDateTime = default(DateTime);

            // On failure TryParseExact leaves default in the out variable, so both return paths
            // give the same value in that case.
            if (!string.IsNullOrWhiteSpace(dateTime) && DateTime.TryParseExact(dateTime, "yyyy-MM-ddTHH:mm:ss.FFF", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out defaultDateTime))
            {
                return defaultDateTime;
            }

            return defaultDateTime;
        }

    }

    public class AlarmSearchResult : SearchResult
    {
        /// <summary>
        /// A null here means either not yet computed or unparsable, so an unparsable date is parsed
        /// again on every read.
        /// </summary>
        private DateTime? _endDateTime;
        private DateTime? _startDateTime;

        public string AlarmConfigurationID { get; set; }
        public string AlarmEndDate { get; set; }
        public string AlarmName { get; set; }
        public string AlarmStartDate { get; set; }
        public string AlarmStatus { get; set; }
        public string AssignToUserName { get; set; }
        public string Comments { get; set; }
        public string ResourceName { get; set; }
        public EventType EventType { get; set; }
        public int AlarmID { get; set; }
        public int RowID { get; set; }

        /// <summary>
        /// Kept out of JSON. After the first successful parse the cached value stays, even if
        /// AlarmEndDate changes later.
        /// </summary>
        [JsonIgnore]
        public DateTime? EndDateTime
        {
            get
            {
                if (!_endDateTime.HasValue)
                {
                    DateTime endDateTime = GetDateTimeObject(AlarmEndDate);
                    _endDateTime = endDateTime != default(DateTime) ? endDateTime : (DateTime?)null;
                }

                return _endDateTime;
            }
        }

        /// <summary>
        /// Kept out of JSON and cached the same way as EndDateTime, but read from AlarmStartDate.
        /// </summary>
        [JsonIgnore]
        public DateTime? StartDateTime
        {
            get
            {
                if (!_startDateTime.HasValue)
                {
                    DateTime startDateTime = GetDateTimeObject(AlarmStartDate);
                    _startDateTime = startDateTime != default(DateTime) ? startDateTime : (DateTime?)null;
                }

                return _startDateTime;
            }
        }
    }

    public class AlarmSearchResultWrapper 
    {
        public AlarmSearchResult[] AlarmQuerySearchResult { get; set; }
        public bool IsFinalResult { get; set; }
    }
}

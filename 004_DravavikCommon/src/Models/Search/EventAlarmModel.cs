/*
 * Stores a search query: its name, owner, date range or day count, event and source types as
 * strings, and the query body as JSON text.
 */
namespace Dravavik.Common.Models.Search
{
    public class EventAlarmModel
    {
        public string UserID { get; set; }
        public string EndDate { get; set; }
        public string EventQueryName { get; set; }
        /// <summary>
        /// EventTypes and SourceTypes are single strings, so any list of types has to be packed
        /// into text by whoever fills them.
        /// </summary>
        public string EventTypes { get; set; }
        public string ExtraData { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// TRUE - Status query
        /// FALSE - Event query
        /// </summary>
        public bool IsAlarmQuery { get; set; }
        public int NoOfDays { get; set; }
        public string OperatorType { get; set; }
        /// <summary>
        /// Raw JSON text that is neither parsed nor checked by this class.
        /// </summary>
        public string QueryJsonData { get; set; }
        
        /// <summary>
        /// 0 - View query
        /// 1 - All query
        /// 2- Temp Query
        /// </summary>
        public int QueryType { get; set; }
        public string SourceTypes { get; set; }
        public string StartDate { get; set; }

    }
}

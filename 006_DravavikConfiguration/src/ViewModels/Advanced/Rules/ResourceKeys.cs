/*
 * Holds named string values for search types, query visibility, logical operators, timeframe
 * choices, placeholders and statuses. Some values are key-style identifiers such as last_7_day,
 * while others are readable text such as Custom range or Database Status.
 */
namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    public static class ResourceKeys
    {
        /// <summary>
        /// These are static fields that are not readonly, so any code can reassign one at runtime,
        /// and every later reader sees the new value.
        /// </summary>
        public static string Search = "Search";
        public static string ThumbnailSearch = "thms";
        public static string MuseumSearch = "epis";
        public static string EventsFrameworkSearch = "events_framework_search";
        public static string AnalyticsSearch = "savvi_search";
        public static string EventsAlarmSearch = "evns";
        public static string AuditLogsSearch = "adtlg";
        public static string ForensicSearch = "ForensicSearch";
        public static string Public = "event_public_query";
        public static string Private = "event_private_query";
        public static string Events = "Events";
        public static string Alarms = "Alarms";
        public static string Or = "OR";
        public static string And = "AND";
        public static string SelectAnUser = "multiselect_select_user";
        public static string Timeframe = "timeframe";
        public static string SelectDays = "select_days";
        public static string SelectResources = "select_resources";
        /// <summary>
        /// CustomDateRange holds the key custom_range, which is separate from CustomRange below,
        /// which holds the text Custom range.
        /// </summary>
        public static string CustomDateRange = "custom_range";
        /// <summary>
        /// The Last* values follow a last_N_day pattern and keep the singular day even for several
        /// days; for example, Last14Days is last_14_day.
        /// </summary>
        public static string Last1Day = "last_1_day";
        public static string Last7Days = "last_7_day";
        public static string Last14Days = "last_14_day";
        public static string Last30Days = "last_30_day";
        public static string CustomRange = "Custom range";
        public static string Name = "Name";
        public static string Selected = "selected_alarms";
        public static string SelectAnAlarm = "selectAnAlarmPalceholder";
        public static string SelectAnEvent = "Select an event";
        public static string SelectAnParameter = "lpr_select_an_parameter";
        public static string UserName = "username_placeholder";
        public static string SystemName = "auditlog_system_name_header";
        public static string Category = "category";
        public static string Closed = "status_closed";
        public static string Open = "status_open";
        public static string DatabaseStatus = "Database Status";
    }
}

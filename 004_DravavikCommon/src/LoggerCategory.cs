/*
 * Names for logger categories. nameof makes each value equal its own field name, so ShellLogger
 * holds "ShellLogger". SystemLogger derives from this class.
 */
namespace Dravavik.Common
{
    public class LoggerCategory
    {
        public static string ShellLogger = nameof(ShellLogger);
        public static string MonitoringLogger = nameof(MonitoringLogger);
        public static string SearchLogger = nameof(SearchLogger);
        public static string ConfigLogger = nameof(ConfigLogger);
        public static string AlarmsLogger = nameof(AlarmsLogger);
        public static string DashboardLogger = nameof(DashboardLogger);
    }
}

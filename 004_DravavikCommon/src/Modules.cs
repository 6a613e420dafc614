/*
 * Module name strings, each equal to its own field name through nameof, such as "ShellModule".
 * Services pass ShellModule when they ask the logger factory for a logger.
 */
namespace Dravavik.Common
{
    public class Modules
    {
        public static string ShellModule = nameof(ShellModule);
        public static string MonitoringModule = nameof(MonitoringModule);
        public static string SearchModule = nameof(SearchModule);
        public static string ConfigModule = nameof(ConfigModule);
        public static string AlarmsModule = nameof(AlarmsModule);
        public static string DashboardModule = nameof(DashboardModule);
        public static string VaxModule = nameof(VaxModule);
    }
}

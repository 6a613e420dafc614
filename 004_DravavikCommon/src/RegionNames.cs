/*
 * Region names for views, each equal to its own field name, so MainView is "MainView". They are
 * static fields, not constants, so they cannot serve as switch case labels or attribute arguments.
 */
namespace Dravavik.Common
{
    public class RegionNames
    {
        public static string LoginView = nameof(LoginView);
        public static string MainView = nameof(MainView);
        public static string ModuleView = nameof(ModuleView);
        public static string AlarmsView = nameof(AlarmsView);
        public static string SearchView = nameof(SearchView);
        public static string DashboardView = nameof(DashboardView);
        public static string ConfigurationView = nameof(ConfigurationView);
        public static string VaxView = nameof(VaxView);
        public static string MonitoringGridView = nameof(MonitoringGridView);
        public static string SearchTabView = nameof(SearchTabView);
    }
}

namespace Dravavik.Dashboard.Constants
{
    /// <summary>
    /// string constant for resouces 
    /// </summary>
    public static class ResourceKey
    {
        /// <summary>
        /// Const variable for dashboard window
        /// </summary>
        public const string Dashboard = "Dashboard";
    }
}

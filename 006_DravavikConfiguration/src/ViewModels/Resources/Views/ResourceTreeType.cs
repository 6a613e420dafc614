namespace Dravavik.Configuration.ViewModels.Resources.Views
{
    /// <summary>
    /// This enum specifies the different types of Resource Tree.
    /// </summary>
    public enum ResourceTreeType
    {
        /// <summary>
        /// All is the default value 0, so an unset tree shows every kind.
        /// </summary>
        All,
        View,
        Map
    }
}

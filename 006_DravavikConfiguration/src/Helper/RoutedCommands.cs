using System.Windows.Input;

namespace Dravavik.Configuration.Helper
{
    /// <summary>
    /// Routed commands of the configuration views.
    /// </summary>
    public static class RoutedCommands
    {
        /// <summary>
        /// Carries true to show and false to hide the spinner of the ConfigView that handles it.
        /// </summary>
        public static readonly RoutedCommand ShowSpinnerCommand = new(nameof(ShowSpinnerCommand), typeof(RoutedCommands));
    }
}

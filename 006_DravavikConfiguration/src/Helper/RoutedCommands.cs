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

        /// <summary>
        /// Carries a navigation request from a PlaceholderGrid to its ConfigView.
        /// </summary>
        public static readonly RoutedCommand NavigationRequestCommand = new(nameof(NavigationRequestCommand), typeof(RoutedCommands));
    }
}

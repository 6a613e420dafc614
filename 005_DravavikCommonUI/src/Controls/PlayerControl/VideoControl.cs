using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Dravavik.Common.Contracts;

namespace Dravavik.Common.UI.Controls.PlayerControl
{
    /// <summary>
    /// Hosts the native renderer's window (PlayerCanvas). A native window covers every WPF element
    /// above it, so views hide the players while a dialog or pop-up is shown over them.
    /// </summary>
    public class VideoControl : UserControl, IPlayerVisibilityController
    {
        private readonly WindowsFormsHost _host;

        public VideoControl()
        {
            PlayerCanvas = new PlayerCanvas();
            _host = new WindowsFormsHost { Child = PlayerCanvas };
            Content = _host;
        }

        public PlayerCanvas PlayerCanvas { get; }

        public void ShowPlayers() => _host.Visibility = Visibility.Visible;

        public void HidePlayers() => _host.Visibility = Visibility.Hidden;
    }
}

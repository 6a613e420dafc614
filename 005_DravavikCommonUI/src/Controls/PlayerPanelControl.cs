/*
 * A WPF control with two dependency properties: Volume, a number defaulting to 0.0, and Mute, a
 * flag defaulting to false. Templates and bindings read and set them, and the CLR properties only
 * forward to GetValue and SetValue, so no extra logic runs on change.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls
{
    public class PlayerPanelControl : Control
    {
        /// <summary>
        /// Registered under the name "Volume", matching the CLR property, so bindings and templates
        /// use "Volume".
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
            "Volume",
            typeof(double),
            typeof(PlayerPanelControl),
            new PropertyMetadata(0.0));

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public static readonly DependencyProperty MuteProperty = DependencyProperty.Register(
            "Mute",
            typeof(bool),
            typeof(PlayerPanelControl),
            new PropertyMetadata(false));

        /// <summary>
        /// XAML bindings call SetValue directly, so code added to this setter would not run for
        /// them.
        /// </summary>
        public bool Mute
        {
            get { return (bool)GetValue(MuteProperty); }
            set { SetValue(MuteProperty, value); }
        }
    }
}

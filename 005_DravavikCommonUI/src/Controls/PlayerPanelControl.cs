using System.Windows;
using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls
{
    public class PlayerPanelControl : Control
    {
        /// <summary>
        /// Registered under the name "Volume", matching the CLR property, so bindings and templates
        /// use "Volume" even though the field is named Volume1Property.
        /// </summary>
        public static readonly DependencyProperty Volume1Property = DependencyProperty.Register(
            "Volume",
            typeof(double),
            typeof(PlayerPanelControl),
            new PropertyMetadata(0.0));

        public double Volume
        {
            get { return (double)GetValue(Volume1Property); }
            set { SetValue(Volume1Property, value); }
        }

        /// <summary>
        /// Defaults to false, so the panel starts unmuted until a binding or setter changes it.
        /// </summary>
        public static readonly DependencyProperty MuteProperty = DependencyProperty.Register(
            "Mute",
            typeof(bool),
            typeof(PlayerPanelControl),
            new PropertyMetadata(false));

        public bool Mute
        {
            get { return (bool)GetValue(MuteProperty); }
            set { SetValue(MuteProperty, value); }
        }
    }
}

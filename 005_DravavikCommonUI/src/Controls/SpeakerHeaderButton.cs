/*
 * A header button for press-and-hold audio. Pressing a mouse button captures the mouse and runs
 * CaptureAudioCommand, and releasing it frees the mouse and runs ReleaseAudioCommand. Both
 * commands come from dependency properties and either may be unset, in which case its step is
 * skipped. IsSpeakerPressed is stored for bindings, but these handlers never change it.
 */
using System.Windows;
using System.Windows.Input;

namespace Dravavik.Common.UI.Controls
{
    public class SpeakerHeaderButton : HeaderButton
    {
        public SpeakerHeaderButton()
        {
            // Passing true lets the handlers run even if the base button marks these events
            // handled; any mouse button triggers them, not only the left.
            this.AddHandler(MouseDownEvent, new MouseButtonEventHandler(HeaderButton_MouseDown), true);
            this.AddHandler(MouseUpEvent, new MouseButtonEventHandler(HeaderButton_MouseUp), true);
        }

        #region Properties

        #region DependencyProperties

        public static readonly DependencyProperty CaptureAudioCommandProperty = DependencyProperty.Register("CaptureAudioCommand",
            typeof(ICommand), typeof(SpeakerHeaderButton), new PropertyMetadata());

        public ICommand CaptureAudioCommand
        {
            get { return (ICommand)GetValue(CaptureAudioCommandProperty); }
            set { SetValue(CaptureAudioCommandProperty, value); }
        }

        /// <summary>
        /// The field name differs from the registered name "ReleaseAudioCommand"; bindings must use
        /// the registered name.
        /// </summary>
        public static readonly DependencyProperty ReleaseAudioProperty = DependencyProperty.Register("ReleaseAudioCommand",
            typeof(ICommand), typeof(SpeakerHeaderButton), new PropertyMetadata());

        public ICommand ReleaseAudioCommand
        {
            get { return (ICommand)GetValue(ReleaseAudioProperty); }
            set { SetValue(ReleaseAudioProperty, value); }
        }

        public static readonly DependencyProperty IsSpeakerPressedProperty = DependencyProperty.Register("IsSpeakerPressed",
            typeof(bool), typeof(SpeakerHeaderButton), new PropertyMetadata(false));

        public bool IsSpeakerPressed
        {
            get { return (bool)GetValue(IsSpeakerPressedProperty); }
            set { SetValue(IsSpeakerPressedProperty, value); }
        }

        #endregion

        #endregion

        #region Methods


        private void HeaderButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            // Runs with a null parameter, after capture is freed.
            ReleaseAudioCommand?.Execute(null);
        }

        private void HeaderButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With the mouse captured, the matching MouseUp still reaches this control after the
            // pointer leaves it, so the release command runs.
            CaptureMouse();
            CaptureAudioCommand?.Execute(null);
        }
        #endregion
    }
}

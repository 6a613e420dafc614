/*
 * Shows a banner that slides open and fades in whenever Message gets a non-blank value, then hides
 * it by collapsing Height to zero and fading Opacity out. Three storyboards are built once the
 * control is loaded: one to show, one to hide after a seven-second delay when AutoHide is set, and
 * one to hide on a click. Both hiding paths end by setting Message to an empty string, which does
 * not restart the show animation.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Dravavik.Common.UI.Controls
{
    /// <summary>
    /// Логика взаимодействия для SliderNotification.xaml
    /// </summary>
    public partial class SliderNotification : UserControl
    {
        #region Public fields

        /// <summary>
        /// Текст уведомления
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(SliderNotification),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, e) =>
                    {
                        if (o is SliderNotification sliderNotification) 
                        {
                            // Blank values, including the empty string written by the hide
                            // handlers, are ignored, so clearing the message never replays the
                            // show animation.
                            if (!string.IsNullOrWhiteSpace(e.NewValue?.ToString()))
                            {
                                // Stopping the show and close storyboards before restarting lets a
                                // new message cut off an animation already in progress.
                                sliderNotification._beginStoryBoard.Stop(sliderNotification);
                                sliderNotification._endStoryBoard.Stop(sliderNotification);
                                // Started as controllable so the later Stop(this) calls can halt
                                // it; before Loaded the storyboard has no children yet.
                                sliderNotification._beginStoryBoard.Begin(sliderNotification, true);
                            }
                        }
                    })); 

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        /// <summary>
        /// Флаг автоскрытия баннера
        /// </summary>
        public static readonly DependencyProperty AutoHideProperty =
            DependencyProperty.Register(nameof(AutoHide), typeof(bool), typeof(SliderNotification),
                new PropertyMetadata(true));

        public bool AutoHide
        {
            get => (bool)GetValue(AutoHideProperty);
            set => SetValue(AutoHideProperty, value);
        }

        /// <summary>
        /// Высота баннера
        /// </summary>
        public static readonly DependencyProperty BannerHeightProperty =
            DependencyProperty.Register(nameof(BannerHeight), typeof(double), typeof(SliderNotification),
                new PropertyMetadata(30d));

        public double BannerHeight
        {
            get => (double) GetValue(BannerHeightProperty);
            set => SetValue(BannerHeightProperty, value);
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Задержка перед автоскрытием баннера (в сек.)
        /// </summary>
        private const double TimeDelayForFadeOut = 7;

        /// <summary>
        /// Длительность проигрывания анимации проявления баннера (в сек.)
        /// </summary>
        private const double SlideInTime = 0.3;

        /// <summary>
        /// Длительность проигрывания анимации скрытия баннера (в сек.)
        /// </summary>
        private const double SlideOutTime = 0.3;

        /// <summary>
        /// The show, delayed auto-hide and click-to-close storyboards, filled with children only in
        /// the Loaded handler.
        /// </summary>
        private readonly Storyboard _beginStoryBoard = new Storyboard();
        private readonly Storyboard _autoHideStoryBoard = new Storyboard();
        private readonly Storyboard _endStoryBoard = new Storyboard();

        #endregion

        #region Ctor

        /// <inheritdoc />
        public SliderNotification()
        {
            InitializeComponent();
            Loaded += SliderNotification_Loaded;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Builds the three storyboards after loading; each call adds animations and a Completed
        /// handler to its storyboard.
        /// </summary>
        private void SliderNotification_Loaded(object sender, RoutedEventArgs e)
        {
            SetFadeOutAnimation();
            SetFadeInAnimation();
            SetAutoHideAnimation();
        }

        private void SetAutoHideAnimation()
        {
            // Both hide animations start 7 s after the storyboard begins and last 0.3 s, so the
            // banner disappears about 7.3 s after it finished sliding in.
            _autoHideStoryBoard.Children.Add(AddFadeOutAnimation(TimeDelayForFadeOut));
            _autoHideStoryBoard.Children.Add(GetTransformOutAnimation(TimeDelayForFadeOut));
            _autoHideStoryBoard.Completed += _autoHideStoryBoard_Completed;             
        }

        private void _autoHideStoryBoard_Completed(object sender, EventArgs e)
        {
            // Clearing Message marks the banner as closed and, because the property binds two-way
            // by default, writes the empty string back to a bound source.
            Message = string.Empty;
        }

        private void SetFadeOutAnimation()
        {
            _endStoryBoard.Children.Add(AddFadeOutAnimation());
            _endStoryBoard.Children.Add(GetTransformOutAnimation());
            _endStoryBoard.Completed += _endStoryBoard_Completed;
        }
        
        private void _endStoryBoard_Completed(object sender, EventArgs e)
        {
            Message = string.Empty;
        }

        private void SetFadeInAnimation()
        {
            _beginStoryBoard.Children.Add(AddFadeInAnimation());
            _beginStoryBoard.Children.Add(GetTransformInAnimation());
            _beginStoryBoard.Completed += _beginStoryBoard_Completed;
        }
        
        /// <summary>
        /// Runs when the show animation finishes; only then does the auto-hide countdown begin.
        /// </summary>
        private void _beginStoryBoard_Completed(object sender, EventArgs e)
        {
            if (AutoHide) 
            {
                // Every storyboard is stopped before the auto-hide one restarts, so repeated
                // messages reset the seven-second wait instead of stacking.
                _beginStoryBoard.Stop(this);
                _endStoryBoard.Stop(this);
                _autoHideStoryBoard.Stop(this);
                _autoHideStoryBoard.Begin(this, true);
            }
        }

        #endregion

        #region Private methods

        #region Animation

        /// <summary>
        /// Fades Opacity from 1 to 0 over 0.3 s after a delay; the default 0.1 s start is used by
        /// the click-to-close storyboard.
        /// </summary>
        private AnimationTimeline AddFadeOutAnimation(double beginTime = 0.1)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(SlideInTime)))
            {
                BeginTime = TimeSpan.FromSeconds(beginTime)
            };

            Storyboard.SetTarget(fadeOutAnimation, this);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(OpacityProperty));
            return fadeOutAnimation;
        }

        private AnimationTimeline GetTransformInAnimation()
        {
            // The end value is taken now, so with the default BannerHeight of 30 the banner grows
            // from 0 to 30 over 0.3 s.
            DoubleAnimation heightAnimation =
                new DoubleAnimation(0, GetBannerHeight(), new Duration(TimeSpan.FromSeconds(SlideInTime)));

            Storyboard.SetTarget(heightAnimation, this);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));
            return heightAnimation;
        }

        /// <summary>
        /// Collapses Height from the banner height captured at build time down to 0, starting after
        /// beginTime seconds.
        /// </summary>
        private AnimationTimeline GetTransformOutAnimation(double beginTime = 0.1)
        {
            DoubleAnimation heightAnimation =
                new DoubleAnimation(GetBannerHeight(), 0, new Duration(TimeSpan.FromSeconds(SlideOutTime)))
                {
                    BeginTime = TimeSpan.FromSeconds(beginTime)
                };

            Storyboard.SetTarget(heightAnimation, this);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));
            return heightAnimation;
        }

        private AnimationTimeline AddFadeInAnimation()
        {            
            DoubleAnimation fadeInAnimation =
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(SlideOutTime)));

            Storyboard.SetTarget(fadeInAnimation, this);
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(OpacityProperty));

            return fadeInAnimation;
        }

        #endregion

        #endregion

        #region Private refresh

        private double GetBannerHeight() => BannerHeight;

        #endregion

        #region Events handler

        /// <summary>
        /// Click handler: halts the show animation and plays the close storyboard, whose fade and
        /// collapse start 0.1 s later and end about 0.4 s after the click.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            _beginStoryBoard.Stop(this);
            _endStoryBoard.Stop(this);
            _endStoryBoard.Begin(this, true);
        }

        #endregion
    }
}

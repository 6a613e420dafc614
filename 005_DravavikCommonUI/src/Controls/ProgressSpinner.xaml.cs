/*
 * Spinner control with no behavior of its own: it only declares dependency properties for brush,
 * opacity, size bounds, message and visibility, and leaves all rendering to its markup. Defaults
 * are the transparent brush, opacity 0.8 and size 60. The size bounds start at 0.0, ShowSpinner at
 * false and ProgressMessage at null, because those registrations give no default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dravavik.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for ProgressSpinner.xaml
    /// </summary>
    public partial class ProgressSpinner : UserControl
    {
        /// <summary>
        /// Typed as SolidColorBrush, so setting a gradient or image brush fails the dependency
        /// property type check instead of being accepted.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register(
                nameof(BackgroundBrush),
                typeof(SolidColorBrush),
                typeof(ProgressSpinner),
                new PropertyMetadata(Brushes.Transparent));

        public static readonly DependencyProperty BaseOpacityProperty =
            DependencyProperty.Register(
                nameof(BaseOpacity),
                typeof(double),
                typeof(ProgressSpinner),
                new PropertyMetadata(0.8)); // Default opacity

        /// <summary>
        /// Nothing in this class relates these bounds to SpinnerSize; for example, a SpinnerSize of
        /// 60 with MaxSpinnerSize 40 is stored unchanged.
        /// </summary>
        public static readonly DependencyProperty MaxSpinnerSizeProperty = DependencyProperty.Register(
            "MaxSpinnerSize",
            typeof(double),
            typeof(ProgressSpinner));

        public static readonly DependencyProperty MinSpinnerSizeProperty = DependencyProperty.Register(
            "MinSpinnerSize",
            typeof(double),
            typeof(ProgressSpinner));

        /// <summary>
        /// Passing null metadata means no default value and no change callback, so the message
        /// reads null until it is assigned.
        /// </summary>
        public static readonly DependencyProperty ProgressMessageProperty = DependencyProperty.Register(
            "ProgressMessage",
            typeof(string),
            typeof(ProgressSpinner),
            null);

        /// <summary>
        /// Without FrameworkPropertyMetadata flags, bindings to ShowSpinner and the other
        /// properties here are one way unless the binding sets its mode.
        /// </summary>
        public static readonly DependencyProperty ShowSpinnerProperty = DependencyProperty.Register(
            "ShowSpinner",
            typeof(bool),
            typeof(ProgressSpinner));

        public static readonly DependencyProperty SpinnerSizeProperty = DependencyProperty.Register(
            "SpinnerSize",
            typeof(double),
            typeof(ProgressSpinner),
            new PropertyMetadata(60D));

        public ProgressSpinner()
        {
            InitializeComponent();
        }

        public SolidColorBrush BackgroundBrush
        {
            get => (SolidColorBrush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        public double BaseOpacity
        {
            get => (double)GetValue(BaseOpacityProperty);
            set => SetValue(BaseOpacityProperty, value);
        }

        public double MaxSpinnerSize
        {
            get => (double)GetValue(MaxSpinnerSizeProperty);
            set => SetValue(MaxSpinnerSizeProperty, value);
        }

        public double MinSpinnerSize
        {
            get => (double)GetValue(MinSpinnerSizeProperty);
            set => SetValue(MinSpinnerSizeProperty, value);
        }

        public string ProgressMessage
        {
            get => (string)GetValue(ProgressMessageProperty);
            set => SetValue(ProgressMessageProperty, value);
        }

        public bool ShowSpinner
        {
            get => (bool)GetValue(ShowSpinnerProperty);
            set => SetValue(ShowSpinnerProperty, value);
        }

        public double SpinnerSize
        {
            get => (double)GetValue(SpinnerSizeProperty);
            set => SetValue(SpinnerSizeProperty, value);
        }
    }
}

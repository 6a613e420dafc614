// Stand-in for Telerik's cartesian chart (package not served here), written from 007's ServerRamGaugeControl
// xaml: <telerik:RadCartesianChart> with HorizontalAxis <telerik:CategoricalAxis>, VerticalAxis
// <telerik:LinearAxis> and a <telerik:SplineSeries> as content; the code behind renders ChartGrid to an image.
// A chart is a renderer: plain WPF controls that hold their parts and draw nothing of their own.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.Chart;

namespace Telerik.Windows.Controls
{
    [ContentProperty(nameof(Series))]
    public class RadCartesianChart : Control
    {
        public static readonly DependencyProperty HorizontalAxisProperty = DependencyProperty.Register(
            nameof(HorizontalAxis), typeof(Axis), typeof(RadCartesianChart));

        public static readonly DependencyProperty VerticalAxisProperty = DependencyProperty.Register(
            nameof(VerticalAxis), typeof(Axis), typeof(RadCartesianChart));

        public Axis HorizontalAxis
        {
            get => (Axis)GetValue(HorizontalAxisProperty);
            set => SetValue(HorizontalAxisProperty, value);
        }

        public Axis VerticalAxis
        {
            get => (Axis)GetValue(VerticalAxisProperty);
            set => SetValue(VerticalAxisProperty, value);
        }

        public ObservableCollection<SplineSeries> Series { get; } = new ObservableCollection<SplineSeries>();
    }
}

namespace Telerik.Windows.Controls.Chart
{
    public abstract class Axis : Control
    {
    }

    public class CategoricalAxis : Axis
    {
    }

    public class LinearAxis : Axis
    {
    }

    public class SplineSeries : Control
    {
    }
}

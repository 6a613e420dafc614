using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// The chart image that the widgets' HTML export puts in its report: the bound element (first
    /// value) drawn as a PNG data URI. The other bound values (its size) only make the image be
    /// drawn again when they change. An element not laid out yet gives an empty text.
    /// </summary>
    public class ChartImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.FirstOrDefault() is FrameworkElement { ActualWidth: >= 1, ActualHeight: >= 1 } element
                ? $"data:image/png;base64,{System.Convert.ToBase64String(HTMLReportHelper.GetPng(element))}"
                : string.Empty;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}

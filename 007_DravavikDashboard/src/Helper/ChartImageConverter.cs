using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dravavik.Dashboard.Helper
{
    /// <summary>
    /// The chart image that the widgets' HTML export puts in its report: the bound element (first
    /// value) drawn as a PNG data URI. The other bound values (its size, its point count) only make
    /// the image be drawn again when they change. An element not laid out yet gives an empty text.
    /// </summary>
    public class ChartImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.FirstOrDefault() is not FrameworkElement element || element.ActualWidth < 1 || element.ActualHeight < 1)
            {
                return string.Empty;
            }
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(element.ActualWidth), (int)Math.Ceiling(element.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            return $"data:image/png;base64,{System.Convert.ToBase64String(stream.ToArray())}";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
